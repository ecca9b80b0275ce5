/*
 * Builds a LINQ expression-tree predicate from a list of conditions, each comparing a named member
 * of the parameter with a constant. AddQuery collects conditions, AndOr chooses how they combine,
 * and GetPredicate joins them into one Expression over a ParameterExpression the caller supplies
 * and later wraps into a lambda. ClearQuery empties the list so the instance can be reused.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

public class LamdaUtility
{
    public enum AndOrTypeEnum { OR = 0, AND = 1 }

    public enum QueryTypeEnum
    {
        Equal = 0, NotEqual = 1, StringContainsIgnoreCase = 6, StringContains = 7,
        LessThan = 2, GreaterThan = 3, LessThanOrEqual = 4, GreaterThanOrEqual = 5
    }

    private class LamdaUtilityQuery
    {
        public QueryTypeEnum QueryType { get; set; }
        public string ItemName { get; set; }
        public object Keyword { get; set; }
    }

    /// <summary>
    /// Defaults to OR, the enum's zero value, and GetPredicate also falls back to OrElse.
    /// </summary>
    public AndOrTypeEnum AndOr { get; set; }

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    public LamdaUtility()
    {

    }

    /// <summary>
    /// 表示条件を設定します。
    /// </summary>
    /// <param name="type"></param>
    /// <param name="itemName"></param>
    /// <param name="keyword"></param>
    public void AddQuery(QueryTypeEnum type, string itemName, object keyword)
    {
        // Conditions keep insertion order, which is the order they are combined and evaluated.
        mQueryKeywod.Add(new LamdaUtilityQuery() { QueryType = type, ItemName = itemName, Keyword = keyword });
    }

    /// <summary>
    /// 表示条件をクリアする。
    /// </summary>
    public void ClearQuery()
    {
        mQueryKeywod.Clear();
    }

    /// <summary>
    /// Containsのリフレクションインスタンス
    /// </summary>
    private readonly System.Reflection.MethodInfo Contains =
        typeof(string).GetMethod("Contains");

    /// <summary>
    ///  ToLowerのリフレクションインスタンス
    /// </summary>
    private readonly System.Reflection.MethodInfo ToLower =
        typeof(string).GetMethod("ToLower", Type.EmptyTypes);

    /// <summary>
    /// 表示条件クラス
    /// </summary>
    private List<LamdaUtilityQuery> mQueryKeywod = new List<LamdaUtilityQuery>();

    /// <summary>
    /// 表示する条件を返却します。指定方法はand,or指定にしか対応していません。
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public Expression GetPredicate(ParameterExpression param)
    {
        // With no conditions the predicate is true | true, so every item matches.
        if (mQueryKeywod.Count <= 0)
        {
            return Expression.Or(Expression.Constant(true), Expression.Constant(true));
        }

        List<Expression> predList = new List<Expression>();
        mQueryKeywod.ForEach(q =>
        {
            predList.Add(GetExpressionOperator(q.QueryType, param, q.ItemName, q.Keyword));
        });
        ExpressionType exType = ExpressionType.OrElse;
        switch (AndOr)
        {
            case AndOrTypeEnum.AND: exType = ExpressionType.AndAlso; break;
            case AndOrTypeEnum.OR: exType = ExpressionType.OrElse; break;
        }
        // Left fold: conditions a, b and c give (a op b) op c, and AndAlso or OrElse short-circuit
        // in that order.
        return predList.Aggregate((l, r) => Expression.MakeBinary(exType, l, r));
    }

    /// <summary>
    /// 表示する条件を返却します。
    /// </summary>
    /// <param name="type"></param>
    /// <param name="param"></param>
    /// <param name="itemName"></param>
    /// <param name="keyword"></param>
    /// <returns></returns>
    private Expression GetExpressionOperator(QueryTypeEnum type, ParameterExpression param, string itemName, object keyword)
    {
        Expression expression = null;
        // The member is looked up by name on the parameter's type; an unknown name throws
        // ArgumentException.
        MemberExpression left = Expression.PropertyOrField(param, itemName);
        switch (type)
        {
            case QueryTypeEnum.Equal:
                // The constant takes the keyword's runtime type, which must match the member's
                // type; an int property with a long keyword throws InvalidOperationException.
                expression = Expression.Equal(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.NotEqual:
                expression = Expression.NotEqual(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.GreaterThan:
                expression = Expression.GreaterThan(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.GreaterThanOrEqual:
                expression = Expression.GreaterThanOrEqual(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.LessThan:
                expression = Expression.LessThan(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.LessThanOrEqual:
                expression = Expression.LessThanOrEqual(left, Expression.Constant(keyword));
                break;
            case QueryTypeEnum.StringContainsIgnoreCase:
                var constantExpressionForString = Expression.Constant(keyword, typeof(string));
                // Both sides are lowered before Contains, so "ABC" matches the keyword "b".
                expression = Expression.Call(
                  Expression.Call(left, ToLower), Contains, Expression.Call(constantExpressionForString, ToLower));
                // The null test comes first so that AndAlso skips ToLower for a null member.
                expression = Expression.AndAlso(Expression.NotEqual(left, Expression.Constant(null)), expression);
                break;
            case QueryTypeEnum.StringContains:
                var ce = Expression.Constant(keyword, typeof(string));
                // This match is case-sensitive.
                expression = Expression.Call(left, Contains, ce);
                expression = Expression.AndAlso(Expression.NotEqual(left, Expression.Constant(null)), expression);
                break;
        }
        return expression;
    }

}
