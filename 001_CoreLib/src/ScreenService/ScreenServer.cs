namespace ScreenService
{
	using AngleSharp.Dom;
	using CoreLib;
	using MetaUI;
    using Newtonsoft.Json;
    using Remoting;
    using ScreenResources;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public class ScreenServer : RemotableService, IScreenService
	{
		public Dictionary<string, object> ScriptAddins = new Dictionary<string, object>();
		public Dictionary<string, Func<object>> ScriptAddinSetters = new Dictionary<string, Func<object>>();

		public ScreenServer(ComponentOptions loader, IServerTransport transport) : base(transport, Literals.LangClientTreeSearch, true){
			_loader = loader;
		}

		private ComponentOptions _loader;

		public event IconSettings OnScriptAboutToLoad;

		public ComponentOptions ResourceLoader { get { return _loader; } }
		public bool DebugEnabled { get; set; }

		/// <summary>
		/// Actions are rendered exactly like page requests.
		/// </summary>
		public IScreenResponse DoAction(IScreenRequest request) { return GetPage(request); }
		public IScreenResponse GetPage(IScreenRequest request)
		{
			// A fresh helper per request keeps traits, result and the metadata flag from leaking
			// between requests.
			AlertScriptHelper h = new AlertScriptHelper();
			h.Result = new VectorStack();
			h.request = request;
			h.MetaDataSet = false;
			h.pageName = Path.GetFileNameWithoutExtension(request.Page);
			bool isFallbackPage = request.Page == Literals.LangClientFileSlot;
			h._loader = _loader;

			//get our args and addons
			var args = new Dictionary<string, object>();
			// Add throws on a duplicate key, so addin names must not repeat each other or the
			// built-in scope names below.
			ScriptAddins.ToList().ForEach(x => args.Add(x.Key, x.Value));
			// Setters run on every request, so each script sees a value current for that call.
			ScriptAddinSetters.ToList().ForEach(x => args.Add(x.Key, x.Value()));
			// Traits is still null here, so this entry is always null; scripts get the tree
			// through the later publish in MergeTraitsFromString.
			args.Add(Literals.LangClientScopeSearch, h.Traits?.Root);
			args.Add(Literals.LangClientScopeQuery, new Action<string, string>(h.MergeTraitsFromFile));
			args.Add(Literals.LangClientScopeFormat, new Action<string, string>(h.MergeTraitsFromString));
			args.Add(Literals.LangClientScopeInvoke, new Action<object>(h.SetMetaData));
			args.Add(Literals.LangClientScopePublish, request.EditableSettings);
			// Both scope names get the same working-state object, so changes made through either
			// are returned in the result.
			args.Add(Literals.LangClientScopeControl, request.WorkingStateData);
			args.Add(Literals.LangClientScopeOpen, request.WorkingStateData);
			args.Add(Literals.LangClientScopeEdit, request.RequestParams ?? new System.Dynamic.ExpandoObject());
			args.Add(Literals.LangClientScopeCreate, DirectoryManager.DatabaseService);
			// Alert pages run without the config scripts.
			if (!request.ForAlerts)
			{
				List<MenuSerializer> metaScripts = new List<MenuSerializer>() { new Seldevel.PacketGenerator.DefaultNetworkInterfaceData() };
				metaScripts.AddRange(ToolbarConverter.DisableDatabase(
					ex => {
					}));
				args.Add(Literals.LangClientScopeConfig, metaScripts);
			}

			//assign the template
			h.template = new DriveStream(DebugEnabled);

			//get the raw data
			if (string.IsNullOrEmpty(Path.GetExtension(request.Page ?? "")))	//add our extension
				request.Page = Path.Combine(request.Page ?? "", Literals.LangClientFileSlide);
			// A page with no extension is treated as a folder and its default file name is
			// appended before loading.
			var raw = _loader.IncreasePlugin(request.Page);
			// Subscribers can adjust the script engine before the template runs.
			OnScriptAboutToLoad?.Invoke(h.template.colorInstance.JintEngine, _loader, h.template.PublishGroup);
			h.Result.HTML = h.template.CloseComponent(request.Page, raw, args, _loader);
			h.Result.WorkingStateData = request.WorkingStateData;

			// An empty or one-character render is treated as failure and the fallback page is
			// rendered instead; if that page also renders empty, its result is returned as is.
			if (!isFallbackPage && (string.IsNullOrEmpty(h.Result.HTML) || h.Result.HTML.Length <= 1))
			{
				request.Page = Literals.LangClientFileSlot;
				return GetPage(request);
			}

			//if no meta data was set during script evaluation, use what we were given in the request
			if (h.MetaDataSet == false)
			{
				//set right away, otherwise it was set in MetaData call
                if (request.EditableSettings != null)
                {
                    h.Result.EditableSettings = request.EditableSettings;
                    h.Result.SerializedTraits = JsonConvert.SerializeObject(h.Traits);
                    h.MetaDataSet = true;
                } else
					h.SetMetaData(request.EditableSettings);
			}

			return h.Result;
		}
		public string GetStringResource(string resource) {
			return _loader.IncreasePlugin(resource);
		}

		public byte[] GetBinaryResource(string resource) {
			return _loader.FindXmlFile(resource);
		}
		/// <summary>
		/// Class is created per request so we can separate the variables
		/// </summary>
		protected internal class AlertScriptHelper
		{
			protected internal CoreLib.VectorStack Result;
			protected internal bool MetaDataSet;
			protected internal ComponentOptions _loader;
			protected internal string pageName;

			protected internal DriveStream template;
			protected internal IScreenRequest request;
			protected internal TraitTree Traits;

			public AlertScriptHelper()
			{ }

			/// <summary>
			/// Null means the page uses no settings, so defaults are used; the result is then
			/// republished so later script code sees it.
			/// </summary>
			public void SetMetaData(object data)
			{
				var served = data;
				// it is possible that our code did not set this, meaning it is a task that uses none
				if (served == null)
					Result.EditableSettings = ReferenceCollection.DefaultSettings;
				else
				{
					Result.EditableSettings = new MetaSettings(served);
				}

				IconHelper setup = template.colorInstance.Add(Literals.LangClientScopePublish, Result.EditableSettings);
				MetaDataSet = true;
			}

			public void MergeTraitsFromFile(string Filename, string mergePath)
			{
				var xml = _loader.IncreasePlugin(Filename);
				MergeTraitsFromString(xml, mergePath);
			}
			public void MergeTraitsFromString(string traitStr, string mergePath)
			{
				// The first merge becomes the tree itself; it is trimmed of BOM or zero-width
				// characters, like later merges.
				if (Traits == null)
				{   //if we don't have a trait tree constructed, build the first one and return
					traitStr = traitStr.Trim(new char[] { '\uFEFF', '\u200B' });
					Traits = JsonConvert.DeserializeObject<TraitTree>(traitStr);
					Traits.Settings = Result.EditableSettings;
				}
				else
				{   //else, if we have a traitTree setup and a new request arives, merge them together
					// Without a merge path, later trees merge into the default trait.
					Trait mergeTo = DriveDictionary.colorInstance;
					if (!string.IsNullOrEmpty(mergePath))
						mergeTo = Traits.Root[mergePath];
					// Leading or trailing BOM and zero-width spaces would break JSON parsing.
					traitStr = traitStr.Trim(new char[] { '\uFEFF', '\u200B' });
					TraitTree ts = JsonConvert.DeserializeObject<TraitTree>(traitStr);
					ts.Settings = Result.EditableSettings;
					Traits.MergeTraits(ts, mergeTo, false);
				}
                // Republished after every merge so scripts always read the current tree.
                IconHelper m = template.colorInstance.Add(Literals.LangClientScopeSearch, Traits.Root);
			}
		}
	}
}
