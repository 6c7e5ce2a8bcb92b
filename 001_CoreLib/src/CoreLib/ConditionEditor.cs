using System;

namespace CoreLib
{
    public class ConditionEditor
    {
        String m_strPlatform;
        DateTime m_dtBuild;
        Version m_version;

        public ConditionEditor(string platform, string version, DateTime build)
        {
            this.Platform = platform;

            // new Version throws for a null string, a badly formed one, or one with fewer than two
            // parts.
            Version ver = new Version(version);
            // Parts missing from the string read back as -1. They are clamped to 0 because the
            // four-part Version constructor rejects negative values. For example, "2.5" gives
            // 2.5.0.0.
            this.Version = new Version(ver.Major, ver.Minor, ver.Revision > 0 ? ver.Revision : 0, ver.Build > 0 ? ver.Build : 0);
            this.BuildDate = build;
        }

        /// <summary>
        /// int.Parse throws a FormatException for any part that is not a whole number, and an
        /// OverflowException for one that is too large.
        /// </summary>
        public ConditionEditor(string platform, string major, string minor, string revision, string build, DateTime dateBuild)
            : this(platform, int.Parse(major), int.Parse(minor), int.Parse(revision), int.Parse(build), dateBuild)
        {
        }

        public ConditionEditor(string platform, int major, int minor, int revision, int build, DateTime dateBuild)
        {
            this.Platform = platform;
            this.Version = new Version(major, minor, build, revision);
            this.BuildDate = dateBuild;
        }

        /// <summary>
        /// Identify platform such as package, iOS, Windows Phone, UNIX, etc.
        /// </summary>
        public string Platform
        {
            get { return m_strPlatform; }

            private set { m_strPlatform = value; }
        }

        /// <summary>
        /// Date of build used to distinguish between versions building the same application if major, minor, and revision are equal.
        /// </summary>
        public DateTime BuildDate
        {
            get { return m_dtBuild; }

            private set { m_dtBuild = value; }
        }

        /// <summary>
        /// Version and build numbers used to identify the measures to feature and behaviors available in a package.
        /// </summary>
        public Version Version
        {
            get { return m_version; }

            private set { m_version = value; }
        }

        /// <summary>
        /// Version numbers without the build number that indicates the modified date, primarily.
        /// </summary>
        public string RevisionAvailable
        {
            get{return string.Join(".", new int[] {this.Version.Major, this.Version.Minor, this.Version.Revision});}
        }

        /// <summary>
        /// Build number indicating date code was released.
        /// </summary>
        public string BuildNumber
        {
            get{ return this.Version.Build.ToString();}
        }

        /// <summary>
        /// String of the form M.m.r.b where M is Major, m is Minor, r is Revision and b is Build with these delimited by a dot symbol (.).
        /// </summary>
        public string FullVersion
        {
            // These properties read Version directly, so they throw if Version was never set.
            get{ return string.Join(".", new int[] {this.Version.Major, this.Version.Minor, this.Version.Revision, this.Version.Build});}
        }

        /// <summary>
        /// Returns a string with FullVersion appended to the textual representation of Platform in square brackets.
        /// </summary>
        /// <returns>A string in the form P [FullVersion] where P is Platform.</returns>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.Platform, this.FullVersion);
        }
    }
}
