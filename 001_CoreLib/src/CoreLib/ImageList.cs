namespace CoreLib
{
    using Remoting;
    using ScreenResources;
    using ScreenService;

    /// <summary>
    /// Client proxy for the screen service; each call forwards its argument to the remote member of
    /// the same role and returns its result.
    /// </summary>
    public class ImageList : Remotable, IScreenService
    {
        public ImageList(string sid, IClientTransport t) : base(sid, t) { }

        /// <summary>
        /// GetPage and DoAction go to different remote members even though the server side answers
        /// both the same way.
        /// </summary>
        public IScreenResponse GetPage(IScreenRequest request)
        {
            string memberName = GetMemberName(Literals.ScreenServiceMembers.GetPage);
            return DoRemoteFunction<IScreenResponse>(memberName, request);
        }

        public IScreenResponse DoAction(IScreenRequest request)
        {
            string memberName = GetMemberName(Literals.ScreenServiceMembers.DoAction);
            return DoRemoteFunction<IScreenResponse>(memberName, request);
        }

        /// <summary>
        /// Binary and string resources use separate members so bytes are not passed through a
        /// string result.
        /// </summary>
        public byte[] GetBinaryResource(string resourceName)
        {
            string memberName = GetMemberName(Literals.ScreenServiceMembers.GetBinaryResource);
            return DoRemoteFunction<byte[]>(memberName, resourceName);
        }
        public string GetStringResource(string resourceName)
        {
            string memberName = GetMemberName(Literals.ScreenServiceMembers.GetStringResource);
            return DoRemoteFunction<string>(memberName, resourceName);
        }
    }
}
