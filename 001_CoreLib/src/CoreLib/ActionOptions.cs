/*
 * Collects a fixed set of string fields into labelled entries for display or logging. PublishGroup
 * pairs each field, or a combination of several fields built by a helper, with a label from
 * ViewTree.PublishGroup, then drops entries whose value is null or empty. QuoteDrive turns each
 * remaining pair into one line. Derived classes fill the fields, and the protected AllocateFile
 * and NavigateControl helpers let them read a value without letting an exception escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public abstract class ActionOptions
    {
        public string colorInstance;
        public string nextAddress;
        public string rootNode;
        public string nameAvailable;
        public string queryHandle;
        public string versionHeader;
        public string lastNode;
        public string previousFont;
        public string namesCount;
        public string userDataCollection;
        public string keywordsDisposed;
        public string previousQuery;
        public string dataID;
        public string lockDisposed;
        public string handlerInstance;
        public string timerLength;
        public string lockToken;
        public string urlAvailable;
        public string lastGenerator;
        public string previousCaption;
        public string valuesHeader;
        public string wrapperPosition;
        public string managerAvailable;
        public string optionsCollection;

        public List<string> ann;

        protected ActionOptions()
        {
        }

        /// <summary>
        /// Entries appear in a fixed order, which the returned list keeps. The final filter checks
        /// only the finished value, so a combined entry survives whenever its helper returns
        /// non-empty text, even if some of its source fields are empty.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> PublishGroup()
        {
            List<KeyValuePair<string, string>> consoleOutput = new List<KeyValuePair<string, string>>();
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(66963), colorInstance));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(66982), nextAddress));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(66999), rootNode));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67014), nameAvailable));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67035), BookmarkType.PublishGroup(namesCount, ViewTree.PublishGroup(3934))));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67078), XmlFileAttribute.PublishGroup(ViewTree.PublishGroup(67099), userDataCollection, ViewTree.PublishGroup(67120), keywordsDisposed)));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67149), LineProvider.PublishGroup(new string[] { ViewTree.PublishGroup(67176), queryHandle, ViewTree.PublishGroup(67197), lastNode, ViewTree.PublishGroup(67220), versionHeader, ViewTree.PublishGroup(67237), previousFont })));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67258), dataID));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67291), lockDisposed));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67314), handlerInstance));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67323), timerLength));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67338), lockToken));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67349), previousQuery));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67366), XmlFileAttribute.PublishGroup(ViewTree.PublishGroup(67383), previousCaption, ViewTree.PublishGroup(67394), urlAvailable)));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67415), lastGenerator));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67442), valuesHeader));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67489), wrapperPosition));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67542), managerAvailable));
            consoleOutput.Add(new KeyValuePair<string, string>(ViewTree.PublishGroup(67579), optionsCollection));
            return consoleOutput.Where(pair => !string.IsNullOrEmpty(pair.Value)).ToList();
        }

        /// <summary>
        /// Builds the pairs through the virtual PublishGroup, so an override that adds or removes
        /// entries changes these lines too. Each line joins the label and the value with a fixed
        /// separator from ViewTree.
        /// </summary>
        public virtual List<string> QuoteDrive()
        {
            var items = PublishGroup();
            return items.Select(pair => ProcessInfo.PublishGroup(pair.Key, ViewTree.PublishGroup(5557), pair.Value)).ToList();
        }

        /// <summary>
        /// Stores the outcome of AllocateFile in the given field, so a failing getter leaves the
        /// exception text in that field rather than its previous value.
        /// </summary>
        protected void NavigateControl(ref string target, Func<string> getter, Func<Exception, string> onError = null)
        {
            target = AllocateFile(getter, onError);
        }

        /// <summary>
        /// Never throws for a failing getter. It returns the getter's value, otherwise onError's
        /// result, and if onError is missing or throws too, the exception's message. For example, a
        /// getter throwing InvalidOperationException("busy") with no onError yields "busy".
        /// </summary>
        protected string AllocateFile(Func<string> getter, Func<Exception, string> onError = null)
        {
            try
            {
                return getter();
            }
            catch (Exception ex)
            {
                if (onError != null)
                {
                    try
                    {
                        // An exception from onError is discarded, so the original exception's
                        // message is used instead.
                        return onError(ex);
                    }
                    catch
                    {
                    }
                }                
                return ex.Message;
            }           
        }
    }
}
