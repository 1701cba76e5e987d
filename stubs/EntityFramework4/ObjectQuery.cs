// Stand-in for Entity Framework 4's ObjectQuery and ObjectSet (System.Data.Objects): an entity
// set's rows answer LINQ through LINQ to Objects. As in the database's SQL, a navigation or a
// string that is null in a row gives null (or false, 0) in the query instead of throwing.
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Objects
{
    public class ObjectQuery<T> : IOrderedQueryable<T>, IRowSource
    {
        internal readonly ObjectContext Context;
        internal readonly EntityTable Table;
        readonly string include;

        internal ObjectQuery(ObjectContext context, EntityTable table, string include)
        {
            Context = context;
            Table = table;
            this.include = include;
        }

        /// <summary>The rows come with the collection named by path already loaded.</summary>
        public ObjectQuery<T> Include(string path)
        {
            return new ObjectQuery<T>(Context, Table, path);
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<EntityObject> rows = Context.Rows(Table);
            if (include != null)
                Context.Include(rows, typeof(T), include);
            return rows.Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IQueryable IRowSource.Rows()
        {
            return new EnumerableQuery<T>(Enumerable.Select(this, row => row));
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return Expression.Constant(this); }
        }

        public IQueryProvider Provider
        {
            get { return RowQueryProvider.Instance; }
        }
    }

    public sealed class ObjectSet<TEntity> : ObjectQuery<TEntity> where TEntity : class
    {
        internal ObjectSet(ObjectContext context, EntityTable table)
            : base(context, table, null)
        {
        }

        public void AddObject(TEntity entity)
        {
            Context.Add((EntityObject)(object)entity);
        }

        public void DeleteObject(TEntity entity)
        {
            Context.Delete((EntityObject)(object)entity);
        }
    }

    internal interface IRowSource
    {
        /// <summary>The rows for LINQ to Objects, as a sequence that is not a query itself.</summary>
        IQueryable Rows();
    }

    /// <summary>A query built on an entity set; it runs when it is enumerated.</summary>
    internal sealed class RowQuery<T> : IOrderedQueryable<T>
    {
        internal RowQuery(Expression expression)
        {
            Expression = expression;
        }

        public Expression Expression { get; private set; }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public IQueryProvider Provider
        {
            get { return RowQueryProvider.Instance; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return RowQueryProvider.Linq.CreateQuery<T>(RowQueryProvider.Instance.Visit(Expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Runs queries with LINQ to Objects after guarding each member access and method call on
    /// a reference that may be null: null.member gives the member type's default.
    /// </summary>
    internal sealed class RowQueryProvider : ExpressionVisitor, IQueryProvider
    {
        internal static readonly RowQueryProvider Instance = new RowQueryProvider();
        internal static readonly IQueryProvider Linq = new EnumerableQuery<object>(new object[0]);

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new RowQuery<TElement>(expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            return Linq.CreateQuery(Visit(expression));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return Linq.Execute<TResult>(Visit(expression));
        }

        public object Execute(Expression expression)
        {
            return Linq.Execute(Visit(expression));
        }

        /// <summary>An entity set becomes the rows that LINQ to Objects runs over.</summary>
        protected override Expression VisitConstant(ConstantExpression node)
        {
            var rows = node.Value as IRowSource;
            return rows == null ? node : Expression.Constant(rows.Rows());
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            Expression inner = Visit(node.Expression);
            return Guard(inner, node.Update(inner));
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            Expression inner = Visit(node.Object);
            return Guard(inner, node.Update(inner, Visit(node.Arguments)));
        }

        static Expression Guard(Expression inner, Expression access)
        {
            if (inner == null || inner.Type.IsValueType || inner is ConstantExpression || inner is ParameterExpression)
                return access;
            return Expression.Condition(Expression.ReferenceEqual(inner, Expression.Constant(null)), Expression.Default(access.Type), access);
        }
    }
}
