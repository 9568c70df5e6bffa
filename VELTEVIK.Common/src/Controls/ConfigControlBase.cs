/*
 * Provides the base for configuration pages that edit one object of type T, plus two small pages
 * built on it. Setting SelectedObject stores the object and calls ShowObject, which derived pages
 * override to fill their controls. Derived pages report edits through OnValueChanged, which flags
 * the object as changed and then raises ValueChanged, and they report status through
 * OnStatusChanged. SimpleListView fills the page with a details list, and on a right-click it asks
 * the caller's delegates for a context menu built from the selected items' tags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
    /// <summary>
    /// The members that every page of a configuration dialog has (IVeltevikConfigControl), for the
    /// pages below.
    /// </summary>
    public class ConfigControlBase<T> : UserControl, IVeltevikConfigControl<T> where T : class, IVeltevikConfigurable<T>
    {
        private T _SelectedObject;

        public ConfigControlBase()
        {
            Size = new Size(640, 480);
        }

        public string DisplayName { get; set; }

        public T SelectedObject
        {
            get { return _SelectedObject; }
            // Every assignment calls ShowObject, even when the value is the same object or null.
            // The derived pages shown here set SelectedObject as the last step of their
            // constructors, after the controls and delegates that ShowObject reads exist.
            set { _SelectedObject = value; ShowObject(); }
        }

        public IScsServiceClient<IGarriVio> ServiceClient { get; set; }
        public VoidDelegate BeforeOpen { get; set; }
        public VoidDelegate BeforeSave { get; set; }
        public event VoidDelegate<string, object> ValueChanged;
        public event VoidDelegate<bool, string> StatusChanged;

        /// <summary>Shows the selected object in the page</summary>
        protected virtual void ShowObject() { }

        protected void OnValueChanged(string PropertyName, object Value)
        {
            // The flag is set before listeners run, so a ValueChanged handler already sees
            // HasChanged as true. With no selected object, only the event fires.
            if (SelectedObject != null)
                SelectedObject.HasChanged = true;
            if (ValueChanged != null)
                ValueChanged(PropertyName, Value);
        }

        protected void OnStatusChanged(bool Ok, string Message)
        {
            if (StatusChanged != null)
                StatusChanged(Ok, Message);
        }

        /// <summary>
        /// Each named column gets a fixed width of 150. With no names, as in SimpleListView, the
        /// list starts with no columns and the caller adds them.
        /// </summary>
        protected static ListView NewListView(params string[] Columns)
        {
            // Because HideSelection is false, selected rows stay highlighted when the list loses
            // focus, for example while a context menu is open.
            var list = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            foreach (var column in Columns)
                list.Columns.Add(column, 150);
            return list;
        }
    }

    /// <summary>The data service's settings in a property grid</summary>
    public class DefaultDataServiceControl : DefaultPropertyControl<DataServiceBase>
    {
        public DefaultDataServiceControl(DataServiceBase DataService) : base(DataService) { }
    }

    /// <summary>A property grid with the message of the object below it</summary>
    public class DefaultPropertyMessageControl<T> : DefaultPropertyControl<T> where T : class, IVeltevikConfigurable<T>
    {
        public DefaultPropertyMessageControl(T SelectedObject, string Message) : base(SelectedObject)
        {
            Controls.Add(new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 120, Text = Message });
        }
    }

    /// <summary>A list page: the caller fills DataListView; the context menus come from the delegates with the items' tags</summary>
    public class SimpleListView<T> : ConfigControlBase<T> where T : class, IVeltevikConfigurable<T>
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the list already exists when
        /// the constructor adds it and hooks its mouse event.
        /// </summary>
        public ListView DataListView = NewListView();
        public Func<object, ContextMenu> GetContexMenuDelegate;
        public Func<List<object>, ContextMenu> GetMultiContexMenuDelegate;

        public SimpleListView()
        {
            Controls.Add(DataListView);
            DataListView.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Right || DataListView.SelectedItems.Count == 0)
                    return;
                // Only tags that are not null count. For example, two selected rows where one has
                // no tag give one tag, so the single-item delegate is used.
                var tags = DataListView.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).Where(t => t != null).ToList();
                ContextMenu menu = null;
                // A menu is shown only when the matching delegate is set and returns a menu. If
                // every selected tag is null, neither delegate is called.
                if (tags.Count == 1 && GetContexMenuDelegate != null)
                    menu = GetContexMenuDelegate(tags[0]);
                else if (tags.Count > 1 && GetMultiContexMenuDelegate != null)
                    menu = GetMultiContexMenuDelegate(tags);
                // The menu opens at the mouse position, given relative to the list.
                if (menu != null)
                    menu.Show(DataListView, e.Location);
            };
        }
    }
}
