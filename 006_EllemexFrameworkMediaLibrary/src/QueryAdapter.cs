/*
 * Wraps an Entity Framework query expression in a holder that compiles it with CompiledQuery on
 * first use and reuses the compiled delegate after that. The four classes differ only in how many
 * arguments follow the ObjectContext, from zero to three, as the number in each name shows. Each
 * holder keeps its expression and caches the delegate from the first Invoke onward.
 */
using System;
using System.Data.Objects;
using System.Linq.Expressions;

namespace Ellemex.Framework.MediaLibrary
{
    public class QueryAdapter3<TArg0, TArg1, TArg2, TArg3, TResult>
        where TArg0 : ObjectContext
    {
        private Expression<Func<TArg0, TArg1, TArg2, TArg3, TResult>> expression;
        private Func<TArg0, TArg1, TArg2, TArg3, TResult> compiledQuery;
        public QueryAdapter3(Expression<Func<TArg0, TArg1, TArg2, TArg3, TResult>> expression)
        {
            this.expression = expression;
        }
        public TResult Invoke(TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            // Compiles once, on the first Invoke. Later calls reuse the same delegate, so any
            // value that differs between calls must come in as an argument.
            if (compiledQuery == null) compiledQuery = CompiledQuery.Compile(expression);
            return compiledQuery(arg0, arg1, arg2, arg3);
        }
    }
    public class QueryAdapter2<TArg0, TArg1, TArg2, TResult>
        where TArg0 : ObjectContext
    {
        private Expression<Func<TArg0, TArg1, TArg2, TResult>> expression;
        private Func<TArg0, TArg1, TArg2, TResult> compiledQuery;
        public QueryAdapter2(Expression<Func<TArg0, TArg1, TArg2, TResult>> expression)
        {
            this.expression = expression;
        }
        public TResult Invoke(TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            // Uses the same compile-once step with two arguments after the context.
            if (compiledQuery == null) compiledQuery = CompiledQuery.Compile(expression);
            return compiledQuery(arg0, arg1, arg2);
        }
    }
    public class QueryAdapter1<TArg0, TArg1, TResult>
        where TArg0 : ObjectContext
    {
        private Expression<Func<TArg0, TArg1, TResult>> expression;
        private Func<TArg0, TArg1, TResult> compiledQuery;
        public QueryAdapter1(Expression<Func<TArg0, TArg1, TResult>> expression)
        {
            this.expression = expression;
        }
        public TResult Invoke(TArg0 arg0, TArg1 arg1)
        {
            if (compiledQuery == null) compiledQuery = CompiledQuery.Compile(expression);
            return compiledQuery(arg0, arg1);
        }
    }
    public class QueryAdapter0<TArg0, TResult>
        where TArg0 : ObjectContext
    {
        private Expression<Func<TArg0, TResult>> expression;
        private Func<TArg0, TResult> compiledQuery;
        public QueryAdapter0(Expression<Func<TArg0, TResult>> expression)
        {
            this.expression = expression;
        }
        public TResult Invoke(TArg0 arg0)
        {
            if (compiledQuery == null) compiledQuery = CompiledQuery.Compile(expression);
            return compiledQuery(arg0);
        }
    }
}
