/*
 * Carries the previous and new selected index of a selection change; both stay settable after
 * construction.
 */
using System;

namespace Xamarin.Forms.ComboBox
{
    public class SelectedIndexChangedEventArgs : EventArgs
    {
        public SelectedIndexChangedEventArgs(int oldIndex, int newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public int OldIndex { get; set; }

        public int NewIndex { get; set; }
    }
}
