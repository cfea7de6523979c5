/*
 * Raises property change notifications for derived classes, from either a property name or a
 * lambda such as () => Name, and its SetField helpers assign a backing field and notify only when
 * the value really changed.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.Generic;

namespace PRITEDEX.Freedom.Domain
{
    public class NotifyPropertyChangedBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed after the null check
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler emitter = this.PropertyChanged;
            if (emitter != null)
                emitter(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, String propertyName)

        {
            // Uses the type's default equality, so assigning an equal value returns false and
            // raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
        {
            if (selectorExpression == null)
                throw new ArgumentNullException("selectorExpression");
            // Only a member access body is accepted; a lambda like () => GetName() throws here.
            var body = selectorExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The body must be a member expression");
            OnPropertyChanged(body.Member.Name);
        }
        
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged<T>(selectorExpression);
            return true;
        }
    }
}
