using System;
using System.Linq.Expressions;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Property names taken from expressions, so a renamed property cannot leave a stale string
    /// behind: P.GetName(() => Name) gives "Name".
    /// </summary>
    public static class P
    {
        public static string GetName<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            return member.Member.Name;
        }
    }
}
