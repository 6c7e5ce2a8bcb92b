/*
 * Keeps a tree of MetaSetting nodes under Root, filled from an object's type and values or from
 * JSON, and resolves dotted paths to nodes. Deserialize calls Init so the tree receives its owning
 * instance. Changes are announced through SettingChangedEvent, which OnChange also subscribes to.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MetaUI
{
	public class MetaSettings
	{
		public Dictionary<string, string> Aliases = new Dictionary<string, string>();

		public MetaSetting Root { get; set; }

		public event SettingChangedHandler SettingChangedEvent;

		public event SettingChangedHandler OnChange
		{
			add
			{
				SettingChangedEvent += value;
			}
			remove
			{
				SettingChangedEvent -= value;
			}
		}

		public MetaSettings()
		{
			Root = new MetaSetting();
		}

		public MetaSettings(object source)
		{
			Root = new MetaSetting();
			Load(source);
		}

		public void Load(object source)
		{
			if (source != null)
			{
				// Each Load replaces Root's children and name before loading.
				Root.Children = CoreLib.MenuQueue.colorInstance;
				Root.Name = source.GetType().Name;
				Root.Load(source.GetType(), source);
			}
		}

		public void Rename(string name, string newName)
		{
		}

		public void FireSettingChanged(MetaSetting setting)
		{
			// The local copy keeps the null check and the call on one delegate even if a handler
			// is removed in between.
			SettingChangedHandler handler = SettingChangedEvent;
			if (handler != null)
			{
				handler(setting);
			}
		}

		public void Init()
		{
			Root.Init(this);
		}

		public void Save(object target)
		{
			if (Root.Children != null)
			{
				Root.Save(target);
			}
		}

		public MetaSetting this[string path]
		{
			get
			{
				return GetSetting(path);
			}
		}

		public void DeleteAtIndex(string path, int index)
		{
			// Throws if the path does not resolve, since GetSetting then returns null.
			GetSetting(path).Children.RemoveAt(index);
		}

		/// <summary>
		/// Aliases apply only when resolving from Root. The first key that prefixes the path,
		/// ignoring case, is combined with the remainder. Each dot-separated segment then selects
		/// one child, and a missing segment returns null. Example: "a.b" yields child "b" of Root's
		/// child "a".
		/// </summary>
		public MetaSetting GetSetting(string path, MetaSetting relativeTo = null)
		{
			if (relativeTo == null)
			{
				foreach (KeyValuePair<string, string> alias in Aliases)
				{
					if (path.StartsWith(alias.Key, System.StringComparison.InvariantCultureIgnoreCase))
					{
						path = CoreLib.BookmarkType.PublishGroup(alias.Value, path.Substring(alias.Key.Length));
						break;
					}
				}
			}
			MetaSetting result = null;
			string[] array = path.Split('.');
			MetaSetting metaSetting = ((relativeTo != null) ? relativeTo : Root);
			for (int i = 0; i < array.Length; i++)
			{
				string name = array[i];
				metaSetting = metaSetting.GetSetting(name);
				if (metaSetting == null)
				{
					break;
				}
				if (i == array.Length - 1)
				{
					result = metaSetting;
				}
			}
			return result;
		}

		public void Merge(MetaSettings other)
		{
			// An empty other tree changes nothing, and otherwise its root children are appended,
			// with duplicates kept.
			if (other.Root == null || other.Root.Children == null)
			{
				return;
			}
			if (Root.Children == null)
			{
				Root.Children = new List<MetaSetting>();
			}
			foreach (MetaSetting child in other.Root.Children)
			{
				Root.Children.Add(child);
			}
		}

		public string Serialize(bool formatted)
		{
			MetaSettings value = this;
			Newtonsoft.Json.Formatting formatting;
			if (!formatted)
			{
				formatting = Newtonsoft.Json.Formatting.None;
			}
			else
			{
				formatting = Newtonsoft.Json.Formatting.Indented;
			}
			return JsonConvert.SerializeObject(value, formatting);
		}

		public static string Serialize(object source, bool includeDefaults = true, bool formatted = false)
		{
			MetaSettings metaSettings = new MetaSettings(source);
			return metaSettings.Serialize(formatted);
		}

		public static MetaSettings Deserialize(string json)
		{
			MetaSettings metaSettings = JsonConvert.DeserializeObject<MetaSettings>(json);
			// Init runs before returning, so Root.Init receives this instance.
			metaSettings.Init();
			return metaSettings;
		}
	}
}
