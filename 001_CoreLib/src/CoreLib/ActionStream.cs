/*
 * Builds a table column entirely from a JSON settings object. The constructor reads the name,
 * captions, hint, alignment, width and an optional script value from the JObject, using keys
 * produced by ViewTree.PublishGroup, and creates an IconHelper only when a script value is
 * present. At display time the column looks up the stat definition keyed by the column Name in the
 * row's own stat collection and shows that value as text. Sorting puts rows without a value first,
 * compares numbers as doubles and strings with string.Compare, and throws for any other value
 * type.
 */
using System;
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;
using NGraphics;
using MetaUI;
using Utils;
using System.Linq.Expressions;
using Jint;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    /// <summary>
    /// Column for a stat.
    /// </summary>
    public class ActionStream: ColumnDef
    {
        /// <summary>
        /// Backing store for Settings; it holds the same JObject passed to the constructor, which
        /// is read again when the script is loaded.
        /// </summary>
        private JObject settings;

        [Setting]
        public JObject Settings
        {
            get
            {
                return settings;
            }

            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// Null unless the settings held a non-empty script value when the constructor ran, so
        /// callers must check it before use.
        /// </summary>
        [MetaSettingIgnore]
        public IconHelper Engine
        {
            get
            {
                return engine;
            }
        }

        /// <summary>
        /// The stat def with which the column can be generated from.
        /// </summary>

        [MetaSettingIgnore]
        public string StatDefName
        {
            get
            {
                return statDefName;
            }

            set
            {
                statDefName = value;
            }
        }

        readonly IconHelper engine;

        string statDefName;

        /// <summary>
        /// Set once in the constructor; true only when the script key held a non-empty string.
        /// </summary>
        bool hasJavaScript = false;

        /// <summary>
        /// Requires a non-null object, since every setting is read from it. A missing key yields
        /// null from Value&lt;string&gt;, which the parse calls below treat as a failed parse.
        /// </summary>
        public ActionStream(JObject colorInstance)
        {
            Settings = colorInstance;
            Name = colorInstance.Value<string>(ViewTree.PublishGroup(2339));
            Caption = colorInstance.Value<string>(ViewTree.PublishGroup(70234));
            MenuCaption = colorInstance.Value<string>(ViewTree.PublishGroup(70249));
            Hint = colorInstance.Value<string>(ViewTree.PublishGroup(70272));
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            Visible = false;
            // Any alignment text that is missing or is not a DiskDictionary member falls back to
            // Right.
            if (Enum.TryParse(colorInstance.Value<string>(
                ViewTree.PublishGroup(70281)), out DiskDictionary textAlignment))
            {
                Align = textAlignment;
            }
            else
            {
                Align = DiskDictionary.Right;
            }

            hasJavaScript = !string.IsNullOrEmpty
                (colorInstance.Value<string>(ViewTree.PublishGroup(70292)));

            // Width defaults to 50 when the value is missing or is not a float.
            NavigateControl = float.TryParse(
                colorInstance.Value<string>(ViewTree.PublishGroup(6201)),
                out float width) ? width : 50f;

            // The script key is read a second time, through Settings, which holds the same object.
            if (hasJavaScript)
            {
                engine = new IconHelper(null, null, false);

                engine.UseJsFile
                    (Settings.Value<string>(ViewTree.PublishGroup(70292)));
            }
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            // Text is empty when the row or its stat collection is null, or when the stat holds no
            // value.
            if (colorInstance?.Stats != null)
            {
                // The column Name doubles as the key of the stat definition.
                IHostStatDef statDef = colorInstance?.Stats?.StatDefs[Name];
                object value = colorInstance?.Stats[statDef];
                if (value != null)
                {
                    return value.ToString();
                }
                else
                {
                    return ("");
                }
            }
            else
            {
                return ("");
            }
        }

        /// <summary>
        /// Rows without values sort before rows with values.
        /// </summary>
        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            object vX = x?.Stats?[x.Stats.StatDefs?[Name]];
            object vY = y?.Stats?[y.Stats.StatDefs?[Name]];

            if (vX == null && vY == null)
            {
                return (0);
            }
            else if (vX == null)
            {
                return (-1);
            }
            else if (vY == null)
            {
                return (1);
            }
            else if (vX is IConvertible convertibleX && !(vX is string))
            {
                return (Nullable.Compare(convertibleX.ToDouble(null),
                (vY as IConvertible)?.ToDouble(null)));
            }
            else if (vX is string)
            {
                return (string.Compare((vX as string), (vY as string)));
            }
            else
            {
                throw new Exception(string.Format(ViewTree.PublishGroup(70197),
                    vX.GetType()));
            }
        }
    }
}
