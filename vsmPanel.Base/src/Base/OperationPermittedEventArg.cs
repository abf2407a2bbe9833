using System;

namespace vsmPanel.Base
{
    /// <summary>
    /// EventArgs instance for OperationPermitted event.
    /// </summary>
    public class OperationPermittedEventArg : EventArgs
    {
        /// <summary>
        /// Mutable so a handler can change the permission reported back to the event raiser.
        /// </summary>
        private PermissonType _permission;

        /// <summary>
        /// The permission type.
        /// </summary>
        public PermissonType Permission
        {
            get { return _permission; }
            set { _permission = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="permission">The permission type.</param>
        public OperationPermittedEventArg(PermissonType permission)
        {
            _permission = permission;
        }
    }
}
