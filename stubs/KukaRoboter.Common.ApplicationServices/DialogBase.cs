/*
 * Stand-in for the controller HMI's dialog base, which the HMI hosts and shows. It only lets the
 * dialogs of this library build: a dialog is a UserControl whose Close hands its result on.
 */
using System.Windows.Controls;

namespace KukaRoboter.Common.ApplicationServices.Dialogs
{
    public class DialogBase : UserControl
    {
        /// <summary>
        /// The value the dialog was closed with, for the dialog's opener to read.
        /// </summary>
        public object Result { get; private set; }

        public void Close(object result)
        {
            this.Result = result;
        }
    }
}
