/*
 * Gets a member name out of a lambda expression tree. The first overload expects the body to be a
 * method call and returns that method's name. The second rejects a null instance and takes the
 * name from a method call or a member access, found either as the whole body or as the right side
 * of a binary body.
 */
using System;
using System.Linq.Expressions;

namespace Bratatra.Framework.Core.Extensions
{
    internal static class ObjectExtension
    {
        public static string GetMemberName<T>(Expression<Func<T, object>> pExpression)
        {
            // A body that is not a method call makes this cast throw InvalidCastException.
            var methodCallExpression = (MethodCallExpression)pExpression.Body;
            return methodCallExpression.Method.Name;
        }

        public static string GetMemberName<T>(this T pInstance, Expression<Action<T>> pExpression)
        {
            if (pInstance == null) throw new ArgumentException("Null object instance.");

            var expression = (LambdaExpression)pExpression;
            // The member is named by the body itself, such as a method call, or by the right side
            // of a binary body.
            var unaryExpression = expression.Body as BinaryExpression;
            Expression operand = unaryExpression == null ? expression.Body : unaryExpression.Right;

            // A call yields the method name and a member access yields the member name. Any other
            // node type throws InvalidOperationException.
            switch (operand.NodeType)
            {
                case ExpressionType.Call:
                    var methodCallExpression = (MethodCallExpression)operand;
                    return methodCallExpression.Method.Name;

                case ExpressionType.MemberAccess:
                    var memberExpression = (MemberExpression)operand;
                    return memberExpression.Member.Name;

                default:
                    throw new InvalidOperationException(string.Format("Invalid operand node type: {0}.", operand.NodeType));
            }
        }
    }
}
