/*
 * Plain holder for three display settings with no logic of its own; the date format starts null
 * and both flags start false until set.
 */
using System.Windows.Shell;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using IxdaRex.WPF;

namespace IxdaRex
{
    public class ProjectSite
    {
        private string m_dateFormat;
        private bool m_onlyShowCurrentSampleSet;
        private bool m_wideFormat;

        public ProjectSite ()
        {
        }

        public string DateFormat
        {
            get { return m_dateFormat; }
            set { m_dateFormat = value; }
        }

        /// <summary>
        /// The property name differs from its backing field m_onlyShowCurrentSampleSet, and callers
        /// use OnlyCurrentSampleSet.
        /// </summary>
        public bool OnlyCurrentSampleSet
        {
            get { return m_onlyShowCurrentSampleSet; }
            set { m_onlyShowCurrentSampleSet = value; }
        }

        public bool WideFormat
        {
            get { return m_wideFormat; }
            set { m_wideFormat = value; }
        }
    }
}
