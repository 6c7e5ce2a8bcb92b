/*
 * Holds a name and description fixed at construction, plus a boolean flag that raises QuoteDrive
 * whenever its value actually changes.
 */
using System;

namespace CoreLib {
    public class ToolboxTree {
        public ToolboxTree(string _name, string _description) {
            Name = _name;
            Description = _description;
        }


        #region -- Properties -------------------------------------------------
        public string Name { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Starts true, so PublishGroup reads true until it is set otherwise.
        /// </summary>
        private bool isDisabled = true;
        public bool PublishGroup {
            get {
                return isDisabled;
            }
            set {
                if (isDisabled != value) {
                    isDisabled = value;
                    // Runs after the field is updated, so handlers that read PublishGroup see the
                    // new value; assigning the current value raises nothing.
                    QuoteDrive?.Invoke(this);
                }
            }
        }
        #endregion


        #region -- Events -----------------------------------------------------
        public event Action<ToolboxTree> QuoteDrive;
        #endregion


    }
}
