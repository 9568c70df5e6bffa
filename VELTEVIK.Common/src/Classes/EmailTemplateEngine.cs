/*
 * Fills an HTML e-mail template whose placeholders are written as #Name#, editing one
 * StringBuilder in place. Single values go in through ParsePlaceholder, and ParseObject resolves
 * every remaining token as a member path on a data object via reflection. Repeating blocks are
 * marked by the same token at their start and end and are expanded once per list item;
 * ParseObjectsLists nests one such block inside another. Every inserted value passes through
 * NL2BR, and ToString returns the current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTEVIK.Types;
using System.Text.RegularExpressions;
using System.Reflection;

namespace VELTEVIK.Common.Classes
{
	public class EmailTemplateEngine
	{
        public EmailTemplateEngine(string EmailTemplate)
        {
            // The current time is filled in here, before any ParseObject call could read
            // "#DateTime.Now#" as a member path on a data object; it is formatted with the current
            // culture.
            EmailBuilder = new StringBuilder(EmailTemplate);
            EmailBuilder.Replace("#DateTime.Now#", DateTime.Now.ToString());
        }

        public StringBuilder EmailBuilder{ get; set; }

        /// <summary>
        /// Replaces every occurrence of #Name#, not just the first.
        /// </summary>
        public void ParsePlaceholder(string Name, string Value)
        {
            EmailBuilder.Replace("#" + Name + "#", NL2BR(Value));
        }

        public void ParseObject(object DataObject)
        {
            ParseObject(EmailBuilder, DataObject );
        }

        /// <summary>
        /// The matches are taken from a snapshot of the text, so values inserted here are never
        /// scanned again for tokens. When a token occurs twice, its first match replaces both and
        /// the second match finds nothing left to replace. A token may not contain a space, so text
        /// such as "# 5 #" is left alone.
        /// </summary>
        private void ParseObject(StringBuilder RowBuilder, object DataObject)
        {
            MatchCollection matches = Regex.Matches(RowBuilder.ToString(), @"#[^ #]*#");
            foreach (Match match in matches)
            {
                string PlaceHolder = FindValue(DataObject, match.Value.Trim(new char[] { '#' }));
                RowBuilder.Replace(match.Value, NL2BR(PlaceHolder));
            }
        }

        public void ParseObjectList(string BlockName, List<object> DataObjectList)
        {
            ParseObjectList(BlockName, DataObjectList, EmailBuilder);
		}

        /// <summary>
        /// Cuts out the text from the first to the last "#BlockName#" and repeats it for each
        /// object. For "A#R#x#R#B" and "R", the length is 3, the start 1 and the end 5. The span
        /// "#R#x#R#" is removed, leaving "AB", and its inner "x" is filled once per object and
        /// inserted at 1. The check end &gt; start + length skips a block that is missing or empty.
        /// An empty list removes the block and inserts nothing.
        /// </summary>
        public void ParseObjectList(string BlockName, List<object> DataObjectList, StringBuilder BlockBuilder)
        {
            if (!string.IsNullOrEmpty(BlockName))
            {
                int BlockStringLength = (BlockName.Length + 2); //+2 für die zwei # bei Aufruf Start-Ende
                int BlockStartIndex = BlockBuilder.ToString().IndexOf("#" + BlockName + "#");
                int BlockEndIndex = BlockBuilder.ToString().LastIndexOf("#" + BlockName + "#");
                if (BlockStartIndex >= 0 && BlockEndIndex >= 0 && BlockEndIndex > (BlockStartIndex + BlockStringLength))
                {
                    StringBuilder BlockContent = new StringBuilder();
                    StringBuilder BlockToParse = new StringBuilder( BlockBuilder.ToString().Substring(BlockStartIndex,(BlockEndIndex + BlockStringLength) - BlockStartIndex ) );

                    BlockBuilder.Remove(BlockStartIndex, (BlockEndIndex + BlockStringLength) - BlockStartIndex);
                    
                    // Removes every marker in the block, including any between its start and end.
                    BlockToParse.Replace("#" + BlockName + "#", "");

                    if (DataObjectList.Count > 0)
                    {
                        foreach (object DataObject in DataObjectList)
                        {
                            StringBuilder RowBuilder = new StringBuilder(BlockToParse.ToString());
                            ParseObject(RowBuilder, DataObject);
                            BlockContent.Append(RowBuilder.ToString());
                        }
                        BlockBuilder.Insert(BlockStartIndex,BlockContent.ToString());
                    }                    
                }

            }
        }

        /// <summary>
        /// Runs only when both lists have the same count, so that each outer object i has its own
        /// inner list DataObjectLists[i].
        /// </summary>
        public void ParseObjectsLists(string MainBlockName, List<object> DataObjectList, string BlockName, List<List<object>> DataObjectLists)
        {
            if (!string.IsNullOrEmpty(MainBlockName) && DataObjectList.Count == DataObjectLists.Count)
            {
                int BlockStringLength = (MainBlockName.Length + 2); //+2 für die zwei # bei Aufruf Start-Ende
                int BlockStartIndex = EmailBuilder.ToString().IndexOf("#" + MainBlockName + "#");
                int BlockEndIndex = EmailBuilder.ToString().LastIndexOf("#" + MainBlockName + "#");
                if (BlockStartIndex >= 0 && BlockEndIndex >= 0 && BlockEndIndex > (BlockStartIndex + BlockStringLength))
                {
                    StringBuilder BlockContent = new StringBuilder();
                    StringBuilder BlockToParse = new StringBuilder(EmailBuilder.ToString().Substring(BlockStartIndex, (BlockEndIndex + BlockStringLength) - BlockStartIndex));

                    EmailBuilder.Remove(BlockStartIndex, (BlockEndIndex + BlockStringLength) - BlockStartIndex);
                    
                    BlockToParse.Replace("#" + MainBlockName + "#", "");

                    if (DataObjectList.Count > 0)
                    {
                        for( int i = 0 ; i < DataObjectList.Count ; i++ )
                        {
                            StringBuilder RowBuilder = new StringBuilder(BlockToParse.ToString());
                            // The inner block is filled first, so that its row tokens come from
                            // the inner objects. Otherwise the outer ParseObject call would
                            // resolve them against the outer object.
                            ParseObjectList(BlockName, DataObjectLists[i], RowBuilder);
                            ParseObject(RowBuilder, DataObjectList[i]);
                            BlockContent.Append(RowBuilder.ToString());
                        }
                        EmailBuilder.Insert(BlockStartIndex, BlockContent.ToString());
                    }
                }

            }
        }

        /// <summary>
        /// Walks a dotted path such as "Customer.Name" one segment at a time. Each segment may be a
        /// public or non-public field, a property or a parameterless method. A null object or a
        /// null segment value yields "".
        /// </summary>
        private string FindValue(object obj, string membername)
        {
            if (obj == null)
                return "";

            object tobj = obj;
            foreach (string mName in membername.Split(new char[]{'.'}))
            {
                tobj = tobj.GetType().InvokeMember(mName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                     BindingFlags.InvokeMethod | BindingFlags.GetField | BindingFlags.GetProperty, null, tobj, null);
                if (tobj == null)
                    return "";
            }

            return tobj.ToVeltevikString();
        }

        /// <summary>
        /// Only "\r\n" becomes "&lt;br /&gt;", so a lone "\n" stays as it is. Null or empty input
        /// gives "".
        /// </summary>
        public string NL2BR(string Input)
        {
            if (!string.IsNullOrEmpty(Input))
                return Input.Replace("\r\n", "<br />");
            else
                return "";
		}

		public override string ToString()
		{
			return EmailBuilder.ToString();
		}
    }
}
