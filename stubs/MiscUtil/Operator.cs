// Stand-in for Jon Skeet's MiscUtil (not served): generic arithmetic on a type parameter
// (Operator.Convert/Add/Subtract/Multiply/Divide, Operator<T>.Zero/Add/.../Equal/GreaterThan...),
// built once per type from System.Linq.Expressions. Types with no operator of their own (byte,
// short...) compute in int and cast back.
using System;
using System.Linq.Expressions;

namespace MiscUtil
{
    public static class Operator
    {
        public static TTo Convert<TFrom, TTo>(TFrom value)
        {
            return Operator<TFrom, TTo>.Convert(value);
        }

        public static T Add<T>(T value1, T value2)
        {
            return Operator<T>.Add(value1, value2);
        }

        public static T Subtract<T>(T value1, T value2)
        {
            return Operator<T>.Subtract(value1, value2);
        }

        public static T Multiply<T>(T value1, T value2)
        {
            return Operator<T>.Multiply(value1, value2);
        }

        public static T Divide<T>(T value1, T value2)
        {
            return Operator<T>.Divide(value1, value2);
        }

        /// <summary>
        /// Builds f(a, b) from the operator; when T has no such operator, computes in int
        /// (or the type given) and converts the result back to T.
        /// </summary>
        internal static Func<T, T, TResult> Build<T, TResult>(Func<Expression, Expression, BinaryExpression> op)
        {
            ParameterExpression a = Expression.Parameter(typeof(T), "a");
            ParameterExpression b = Expression.Parameter(typeof(T), "b");
            Expression body;
            try
            {
                try
                {
                    body = op(a, b);
                }
                catch (InvalidOperationException)
                {
                    body = op(Expression.Convert(a, typeof(int)), Expression.Convert(b, typeof(int)));
                }
                if (body.Type != typeof(TResult))
                    body = Expression.Convert(body, typeof(TResult));
            }
            catch (InvalidOperationException ex)
            {
                // the type has no such operator: calling it says so
                string message = ex.Message;
                return (x, y) => throw new InvalidOperationException(message);
            }
            return Expression.Lambda<Func<T, T, TResult>>(body, a, b).Compile();
        }
    }

    public static class Operator<T>
    {
        public static T Zero { get { return default(T); } }

        public static readonly Func<T, T, T> Add = Operator.Build<T, T>(Expression.Add);
        public static readonly Func<T, T, T> Subtract = Operator.Build<T, T>(Expression.Subtract);
        public static readonly Func<T, T, T> Multiply = Operator.Build<T, T>(Expression.Multiply);
        public static readonly Func<T, T, T> Divide = Operator.Build<T, T>(Expression.Divide);
        public static readonly Func<T, T, T> Or = Operator.Build<T, T>(Expression.Or);
        public static readonly Func<T, T, bool> Equal = Operator.Build<T, bool>(Expression.Equal);
        public static readonly Func<T, T, bool> GreaterThan = Operator.Build<T, bool>(Expression.GreaterThan);
        public static readonly Func<T, T, bool> LessThanOrEqual = Operator.Build<T, bool>(Expression.LessThanOrEqual);
    }

    public static class Operator<TFrom, TTo>
    {
        public static readonly Func<TFrom, TTo> Convert = Build();

        private static Func<TFrom, TTo> Build()
        {
            ParameterExpression value = Expression.Parameter(typeof(TFrom), "value");
            return Expression.Lambda<Func<TFrom, TTo>>(Expression.Convert(value, typeof(TTo)), value).Compile();
        }
    }
}
