/*
 * Presents a VeltevikUser as a configurable object with a single details control. The constructor
 * fills this instance from a user through SynchObjects, and ToVeltevikUser uses the same helper to
 * produce a plain user again. Copy builds a new instance through the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Common.Controls;

namespace VELTEVIK.Common
{
	public class VeltevikUserConfig : VeltevikUser, IVeltevikConfigurable<VeltevikUserConfig>
	{
		public VeltevikUserConfig(VeltevikUser User)
		{
			VeltevikUtils.SynchObjects(User, this);
		}

		#region IVeltevikConfigurable
		public List<IVeltevikConfigControl<VeltevikUserConfig>> GetAllConfigControls()
		{
			return new List<VELTEVIK.Types.Interfaces.IVeltevikConfigControl<VeltevikUserConfig>>()
			{
				this.GetConfigControl()
			};
		}

		private DefaultPropertyControl<VeltevikUserConfig> ConfigDialog;

		public IVeltevikConfigControl<VeltevikUserConfig> GetConfigControl()
		{
			// The control is built on the first request and then reused, so every later call
			// returns the same instance bound to this object.
			if (ConfigDialog == null)
			{
				ConfigDialog = new DefaultPropertyControl<VeltevikUserConfig>(this);
				ConfigDialog.DisplayName = "Details";
			}
			return ConfigDialog;
		}

		[System.ComponentModel.Browsable(false)]
		public bool HasChanged
		{
			get;
			set;
		}

		[System.ComponentModel.Browsable(false)]
		public string AdapterName
		{
			get { return ""; }
		}

		[System.ComponentModel.Browsable(false)]
		[System.Xml.Serialization.XmlIgnore]
        public string DialogInfo { get; set; }

		public VeltevikUserConfig Copy()
		{
			return new VeltevikUserConfig(this);
		}

		#endregion

		/// <summary>
		/// Converts the object back from VeltevikUserConfig to VeltevikUser.
		/// </summary>
		public VeltevikUser ToVeltevikUser()
		{
			var user = new VeltevikUser();
			VeltevikUtils.SynchObjects(this, user);
			return user;
		}

		public override string ToString()
		{
			// A null or empty Name is displayed as "n.a.".
			if (string.IsNullOrEmpty(Name) == false)
				return Name;
			return "n.a.";
		}

		/// <summary>
		/// The explicit interface members forward to the base properties, so interface callers read
		/// and write the same ID and Name as VeltevikUser.
		/// </summary>
		int IVeltevikConfigurable<VeltevikUserConfig>.ID
		{
			get
			{
				return base.ID;
			}
			set
			{
				base.ID = value;
			}
		}

		string IVeltevikConfigurable<VeltevikUserConfig>.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}
    }
}
