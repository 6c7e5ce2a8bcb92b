using ScreenService;

namespace ScreenResources
{
    /// <summary>
    /// Names the screen service shares with its pages: the scope names scripts see, the default
    /// and fallback page files, and the service's own name. Each name reads as itself.
    /// </summary>
    public static class Literals
    {
        public const string LangClientTreeSearch = nameof(LangClientTreeSearch);
        public const string LangClientScopeSearch = nameof(LangClientScopeSearch);
        public const string LangClientScopeQuery = nameof(LangClientScopeQuery);
        public const string LangClientScopeFormat = nameof(LangClientScopeFormat);
        public const string LangClientScopeInvoke = nameof(LangClientScopeInvoke);
        public const string LangClientScopePublish = nameof(LangClientScopePublish);
        public const string LangClientScopeControl = nameof(LangClientScopeControl);
        public const string LangClientScopeOpen = nameof(LangClientScopeOpen);
        public const string LangClientScopeEdit = nameof(LangClientScopeEdit);
        public const string LangClientScopeCreate = nameof(LangClientScopeCreate);
        public const string LangClientScopeConfig = nameof(LangClientScopeConfig);
        public const string LangClientFileSlide = nameof(LangClientFileSlide);
        public const string LangClientFileSlot = nameof(LangClientFileSlot);
        public const string NotificationFolder = nameof(NotificationFolder);

        /// <summary>The members of IScreenService, as remote calls name them.</summary>
        public static class ScreenServiceMembers
        {
            public const string GetPage = nameof(IScreenService.GetPage);
            public const string DoAction = nameof(IScreenService.DoAction);
            public const string GetBinaryResource = nameof(IScreenService.GetBinaryResource);
            public const string GetStringResource = nameof(IScreenService.GetStringResource);
        }
    }
}
