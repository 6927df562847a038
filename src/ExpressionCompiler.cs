using System;
using System.Diagnostics;
using System.Linq.Expressions;

/// <summary>
/// Compiles operator functions from expression trees.
/// </summary>
internal static class ExpressionCompiler {

    /// <summary>
    /// Compiles a unary operator; on failure returns a function that throws.
    /// </summary>
    /// <param name="body">The expression factory.</param>
    /// <returns>The compiled function.</returns>
    [DebuggerHidden]
    public static Func<TArg1, TResult> CompileUnary<TArg1, TResult>(Func<Expression, UnaryExpression> body) {

        // The parameter name only appears in the expression's text form.
        ParameterExpression parameter = Expression.Parameter(typeof(TArg1), StringTable.GetString(-426034005));

        try {

            UnaryExpression expression = body(parameter);

            return Expression.Lambda<Func<TArg1, TResult>>(expression, parameter).Compile();
        }
        catch(Exception exception) {

            // Only the message is kept, and it is captured in the returned function. A failure
            // therefore surfaces when the function is called, not when it is built.
            String message = exception.Message;

            return argument => { throw new InvalidOperationException(message); };
        }
    }

    /// <summary>
    /// Compiles a binary operator without argument conversion.
    /// </summary>
    /// <param name="body">The expression factory.</param>
    /// <returns>The compiled function.</returns>
    public static Func<TArg1, TArg2, TResult> CompileBinary<TArg1, TArg2, TResult>(Func<Expression, Expression, BinaryExpression> body) => CompileBinaryWithConversion<TArg1, TArg2, TResult>(body, false);

    /// <summary>
    /// Compiles a binary operator; on failure returns a function that throws.
    /// </summary>
    /// <param name="body">The expression factory.</param>
    /// <param name="castArgsToResultOnFailure">Whether arguments are converted to the result type when no operator matches.</param>
    /// <returns>The compiled function.</returns>
    [DebuggerHidden]
    public static Func<TArg1, TArg2, TResult> CompileBinaryWithConversion<TArg1, TArg2, TResult>(Func<Expression, Expression, BinaryExpression> body, Boolean castArgsToResultOnFailure) {

        ParameterExpression left = Expression.Parameter(typeof(TArg1), StringTable.GetString(-426034015));
        ParameterExpression right = Expression.Parameter(typeof(TArg2), StringTable.GetString(-426034025));

        try {

            try {

                BinaryExpression expression = body(left, right);

                return Expression.Lambda<Func<TArg1, TArg2, TResult>>(expression, left, right).Compile();
            }
            catch(InvalidOperationException) {

                // The retry with converted arguments happens only when the flag is set and at
                // least one argument type differs from the result type. Expression factories throw
                // InvalidOperationException when no operator fits the types. A conversion that
                // does not exist throws again and reaches the outer catch.
                if(castArgsToResultOnFailure && (typeof(TArg1) != typeof(TResult) || typeof(TArg2) != typeof(TResult))) {

                    Expression castLeft = typeof(TArg1) == typeof(TResult) ? (Expression)left : Expression.Convert(left, typeof(TResult));
                    Expression castRight = typeof(TArg2) == typeof(TResult) ? (Expression)right : Expression.Convert(right, typeof(TResult));

                    return Expression.Lambda<Func<TArg1, TArg2, TResult>>(body(castLeft, castRight), left, right).Compile();
                }

                // Rethrowing lets the outer catch turn this failure into a throwing function as
                // well.
                throw;
            }
        }
        catch(Exception exception) {

            String message = exception.Message;

            // Any other exception from the factory, such as an ArgumentException, also yields a
            // function that throws InvalidOperationException on every call.
            return (first, second) => { throw new InvalidOperationException(message); };
        }
    }
}
