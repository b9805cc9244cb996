/*
 * Raises PropertyChanged on an IChainPropertyChanged object by reading the event's backing
 * delegate through reflection and calling each subscriber itself. After each subscriber gets the
 * original notice, it also gets extra notices named after its own members that carry a
 * ChainPropertyAttribute naming the changed property. Subscribers declare the dependency, so the
 * source needs no knowledge of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable 67

namespace DORRAVEL.IHearYou.Core.Helpers
{
    /// <summary>
    /// AllowMultiple lets one member depend on several source property names, one attribute each.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ChainPropertyAttribute : Attribute
    {
        public string ChainPropertyName { get; private set; }
        public ChainPropertyAttribute(string name)
        {
            this.ChainPropertyName = name;
        }
    }

    public static class ChainPropertyChanged
    {
        /// <summary>
        /// Matches the PropertyChangedEventHandler signature, so an object can re-raise another
        /// source's notice under the same property name.
        /// </summary>
        public static void OnPropertyChanged(this IChainPropertyChanged self, object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(self, e.PropertyName);
        }

        public static void OnPropertyChanged(this IChainPropertyChanged self, [CallerMemberName]string propertyName = null)
        {
            var selfType = self.GetType();

            var eventInfo = selfType.GetRuntimeEvent("PropertyChanged");

            // The backing field is taken as the first runtime field whose name contains the event
            // name, which assumes the compiler-generated field of a field-like event.
            var field = selfType.GetRuntimeFields()
                            .ToList()
                            .Where(f => f.Name.Contains(eventInfo.Name))
                            .FirstOrDefault();

            if (field != null)
            {
                var subscribers = field.GetValue(self) as MulticastDelegate;

                if (subscribers != null)
                    foreach (var subscriber in subscribers.GetInvocationList())
                    {
                        // Subscribers are called one at a time so that each one's chained notices
                        // follow its own original notice.
                        subscriber.DynamicInvoke(self, new PropertyChangedEventArgs(propertyName));

                        // Static handlers have no Target, so they never receive chained notices.
                        if (subscriber.Target != null)
                            foreach (var property in GetChainedProperties(self, propertyName, subscriber.Target))
                            {
                                // Propagate event chain
                                subscriber.DynamicInvoke(self, new PropertyChangedEventArgs(property));
                            }
                    }
            }
        }
        static IEnumerable<string> GetChainedProperties(IChainPropertyChanged self, string propertyName, object subscriber)
        {
            // The attribute map is rebuilt and inverted by reflection on every notice for every
            // subscriber, so the cost grows with subscriber count. A notice without a name (all
            // properties changed) chains nothing.
            return propertyName != null && Invert(ChainPropertyNames(subscriber))
                .TryGetValue(propertyName, out List<string> result)
                    ? result
                    : new List<string>();
        }

        static Dictionary<string /* event subscriber's property name */, List<string> /* chained property names */> ChainPropertyNames(object target)
        {
            var ps = target.GetType().GetRuntimeProperties().ToDictionary(p => p.Name, p => p.GetCustomAttributes(typeof(ChainPropertyAttribute), true).Cast<ChainPropertyAttribute>().Select(a => a.ChainPropertyName).ToList());
            var fs = target.GetType().GetRuntimeFields().ToDictionary(f => f.Name, f => f.GetCustomAttributes(typeof(ChainPropertyAttribute), true).Cast<ChainPropertyAttribute>().Select(a => a.ChainPropertyName).ToList());

            // A property's attribute list replaces a field's list when both share a name.
            foreach (var p in ps)
                fs[p.Key] = p.Value;

            return fs;
        }

        static IDictionary<string, List<string>> Invert(IDictionary<string, List<string>> map)
        {
            var flattened = from key in map.Keys
                            from value in map[key]
                            select new { key, value };

            // Example: {A: [X], B: [X, Y]} inverts to {X: [A, B], Y: [B]}, so a notice for X
            // triggers A and B.
            return flattened.Select(x => x.value).Distinct().ToDictionary(x => x, x => flattened.Where(item => item.value == x).Select(item => item.key).ToList());
        }
    }
}
