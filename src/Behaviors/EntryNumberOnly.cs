/*
 * Keeps an Entry's text to digits by handling TextChanged: empty or whitespace text is left alone,
 * and text holding any non-digit loses its last character.
 */
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
namespace EASYKASIR.Behaviors
{
    class EntryNumberOnly : BehaviorBase<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // Setting Text to the shortened string raises TextChanged again, so the new text
                // is checked once more; valid text is set back unchanged.
                bool isValid = args.NewTextValue.ToCharArray().All(x => Char.IsDigit(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
