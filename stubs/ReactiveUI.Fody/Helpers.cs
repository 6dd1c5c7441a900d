// Stand-in for ReactiveUI.Fody.Helpers (ReactiveUI.Fody is not served). Fody rewrites the marked properties when
// it builds; without it [Reactive] is a plain marker (its property raises no change), and ToPropertyEx does at run
// time what Fody's rewrite of an [ObservableAsProperty] does: each value goes into the property and raises its change.
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }

    public static class ObservableAsPropertyExtensions
    {
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source,
            Expression<Func<TObj, TRet>> property, bool deferSubscription = false, IScheduler scheduler = null)
            where TObj : ReactiveObject
        {
            var member = (PropertyInfo)((MemberExpression)property.Body).Member;
            FieldInfo field = member.DeclaringType.GetField("<" + member.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
            return item.Do(value => field.SetValue(source, value))
                .ToProperty(source, member.Name, default(TRet), deferSubscription, scheduler);
        }
    }
}
