namespace SqlAudit {
    using System;
    using System.Collections.Generic;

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

        static private PropertyChangedSignal PropertyChangedSignal = null;

        /// <summary>
        /// Signalling event
        /// </summary>
        public static event PropertyChangedSignal PropertyChanged {
            add {
                // Delegate.Combine and Remove build a new multicast delegate each time rather than
                // changing the old one in place.
                PropertyChangedSignal = (PropertyChangedSignal)System.Delegate.Combine(PropertyChangedSignal, value);
            }
            remove {
                PropertyChangedSignal = (PropertyChangedSignal)System.Delegate.Remove(PropertyChangedSignal, value);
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
            if (PropertyChangedSignal != null) {
                if (emitSignal == true) {
                    PropertyChangedSignal(sender, propertyName);
                }
            }
        }
    }
}
