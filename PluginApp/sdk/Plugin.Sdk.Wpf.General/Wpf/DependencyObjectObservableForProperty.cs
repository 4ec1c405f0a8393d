/*
 * Lets ReactiveUI observe WPF dependency properties. A property qualifies when its type has a
 * public static field named after it plus "Property" that holds a DependencyProperty. Changes come
 * from DependencyPropertyDescriptor value-changed callbacks. Before-change notifications are not
 * supported, so such requests get affinity 0.
 */
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Изменения свойств зависимостей WPF (Text, IsChecked, ViewModel представления...) для WhenAnyValue и привязок ReactiveUI
    /// </summary>
    internal sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        /// <inheritdoc />
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            if (beforeChanged || !typeof(DependencyObject).IsAssignableFrom(type))
            {
                return 0;
            }

            // A TextBox asked for "Text" finds TextProperty and scores 4, while a plain CLR
            // property scores 0 and is left to other providers.
            return GetDependencyProperty(type, propertyName) != null ? 4 : 0;
        }

        /// <inheritdoc />
        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression,
            string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var property = GetDependencyProperty(type, propertyName)
                ?? throw new ArgumentException($"{type.FullName}.{propertyName} is not a dependency property", nameof(propertyName));
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, type);

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                // значение получает сам ReactiveUI
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                // Disposing the subscription removes the handler; otherwise the descriptor keeps
                // the sender and the observer referenced.
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static DependencyProperty GetDependencyProperty(Type type, string propertyName)
        {
            // FlattenHierarchy also finds static fields declared on base classes, such as
            // TextProperty on TextBox when the type derives from TextBox.
            var field = type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as DependencyProperty;
        }
    }
}
