/*
 * Wraps a value with a bindable IsSelected flag, so bindings see selection changes. Equality
 * against a raw value compares it with the wrapped Data.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace MitaNex.Mobile.Helpers
{
    public class SelectableData<T> : BindableObject, IEquatable<T>
    {
        public T Data { get; set; }

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create("IsSelected", typeof(bool), typeof(SelectableData<T>), default(bool));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool Equals(T other)
        {
            // Throws if Data is null, because Equals is called on it.
            return Data.Equals(other);
        }
    }
}
