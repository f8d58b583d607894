namespace SqlAudit {
    using System;

    /// <summary>
    /// Begins the process of propogating property changed notification, 
    /// which cascades up to the parent auditing object
    /// </summary>
    public static class SqlAuditENS {
        /// <summary>
        /// When false, Signal drops notices silently; nothing queues them, so changes made while it
        /// is off are never reported.
        /// </summary>
        static internal bool emitSignal = true;

        static private PropertyChangedSignal propertyChanged = null;

        /// <summary>
        /// Signalling event
        /// </summary>
        public static event PropertyChangedSignal PropertyChanged {
            add {
                propertyChanged += value;
            }
            remove {
                propertyChanged -= value;
            }
        }

        /// <summary>
        /// Emits the property changed signal
        /// </summary>
        /// <param name="sender">Object calling the Signal method</param>
        /// <param name="propertyName">The property name of the object that changed</param>
        public static void Signal(object sender, string propertyName) {
            // Signal fires before the caller stores the new value, so a handler still sees the old
            // value.
            if (propertyChanged != null) {
                if (emitSignal == true) {
                    propertyChanged(sender, propertyName);
                }
            }
        }
    }
}
