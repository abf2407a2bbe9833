using System;
using System.Linq.Expressions;

namespace Lanrotor.Common
{
    public static class NameOf<T>
    {
        /// <summary>
        /// The name of the member that <paramref name="member"/> reads, e.g. "Prefix" for
        /// <c>t =&gt; t.Prefix</c>.
        /// </summary>
        public static string Member(Expression<Func<T, object>> member)
        {
            var body = member.Body is UnaryExpression unary ? unary.Operand : member.Body;

            return body is MemberExpression access
                ? access.Member.Name
                : throw new ArgumentException("The expression does not read a member.", nameof(member));
        }
    }
}
