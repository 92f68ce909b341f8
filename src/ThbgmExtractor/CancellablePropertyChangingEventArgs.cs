/*
 * Adds to PropertyChangingEventArgs a settable Cancel flag, starting as false, that handlers can
 * set for the raising code to read.
 */
using System.ComponentModel;

namespace Selraren.Applications.ThbgmExtractor
{
    public class CancellablePropertyChangingEventArgs : PropertyChangingEventArgs {
        public bool Cancel { get; set; }

        public CancellablePropertyChangingEventArgs(string propertyName)
            : base(propertyName)
        {
            Cancel = false;
        }
    }
}
