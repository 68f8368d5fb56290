// Stand-in for Telerik.Windows.Controls.ViewModelBase (Telerik UI for WPF): property-change
// notification by name or by lambda, and the Dispose pattern the view models override.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property named by the lambda, e.g. () => IsBusy.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            Expression body = propertyExpression.Body;
            UnaryExpression unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }

            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", "propertyExpression");
            }

            OnPropertyChanged(member.Member.Name);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
