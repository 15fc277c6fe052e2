// Stand-in for Eto's Mac platform: the generic handler. Every Eto handler interface is served by
// a property bag (a DispatchProxy) that keeps what is set and answers defaults; a HandlerPart gives
// the few handlers whose behaviour matters (application, windows, dialogs, timer, printing) their
// own members, which take precedence over the bag.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Eto.Forms;

namespace Eto.Mac
{
    /// <summary>
    /// Unlike Eto.Mac's handlers, which each create and wrap an AppKit control, this proxy creates
    /// no native control: a property reads back the last value set, or a default, and ControlObject
    /// is null unless a part supplies one.
    /// </summary>
    internal class HandlerBag : DispatchProxy, IControlObjectSource
    {
        static readonly ConcurrentDictionary<(Type, MethodInfo), MethodInfo> partMethods = new ConcurrentDictionary<(Type, MethodInfo), MethodInfo>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        Type iface;
        internal HandlerPart Part;

        internal static object Create(Type iface, Func<HandlerPart> part)
        {
            var bag = (HandlerBag)DispatchProxy.Create(iface, typeof(HandlerBag));
            bag.iface = iface;
            bag.Part = part?.Invoke();
            if (bag.Part != null)
                bag.Part.Bag = bag;
            return bag;
        }

        internal Widget Widget => values.TryGetValue("Widget", out var w) ? (Widget)w : null;

        object IControlObjectSource.ControlObject => Part?.ControlObject;

        // A property of the handler by name, as the widget would read or write it.
        internal object this[string name]
        {
            get => Get(name, Property(name).GetMethod);
            set => Set(name, value);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var own = Part == null ? null : partMethods.GetOrAdd((Part.GetType(), method), k => FindPartMethod(k.Item1, k.Item2));
            if (own != null)
            {
                try
                {
                    return own.Invoke(Part, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            var name = method.Name;
            if (name.StartsWith("get_") && args.Length == 0)
                return Get(name.Substring(4), method);
            if (name.StartsWith("set_") && args.Length == 1)
            {
                Set(name.Substring(4), args[0]);
                return null;
            }
            if (name == "OnLoadComplete" && Widget is Control control)
                WindowPart.LoadedIntoShownWindow(control);
            // Controls sit at the screen's origin: a screen position is the position in the control.
            if ((name == "PointFromScreen" || name == "PointToScreen") && args.Length == 1)
                return args[0];
            // Shared pen and brush handlers: Create(...) gives the control object, GetX(widget) and
            // SetX(widget, value) read and write it.
            if (name == "Create" && method.ReturnType == typeof(object))
                return new Dictionary<string, object>();
            if (args.Length > 0 && args[0] is Widget shared && shared.ControlObject is Dictionary<string, object> store)
            {
                if (name.StartsWith("Get") && args.Length == 1)
                    return store.TryGetValue(name.Substring(3), out var v) ? v : Default(name.Substring(3), method);
                if (name.StartsWith("Set") && args.Length == 2)
                {
                    store[name.Substring(3)] = args[1];
                    return null;
                }
            }
            // Any other method without a part does nothing and returns a default, where an Eto.Mac
            // handler would act on its native control; Focus or Invalidate, for example, have no
            // effect here.
            return Default(name, method);
        }

        static MethodInfo FindPartMethod(Type part, MethodInfo method)
        {
            var found = part.GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance, method.GetParameters().Select(p => p.ParameterType).ToArray());
            return found != null && found.DeclaringType != typeof(object) && found.DeclaringType != typeof(HandlerPart) ? found : null;
        }

        PropertyInfo Property(string name)
        {
            return new[] { iface }.Concat(iface.GetInterfaces()).Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }

        object Get(string name, MethodInfo getter)
        {
            lock (values)
            {
                if (values.TryGetValue(name, out var value))
                    return value;
                value = Default(name, getter);
                if (value is Widget || value is IList)
                    values[name] = value;
                return value;
            }
        }

        void Set(string name, object value)
        {
            object old;
            lock (values)
            {
                if (!values.TryGetValue(name, out old))
                {
                    var getter = Property(name)?.GetMethod;
                    old = getter == null || typeof(Widget).IsAssignableFrom(getter.ReturnType) ? null : Default(name, getter);
                }
                values[name] = value;
            }
            // Eto leaves value-changed events to the platform: a changed value calls On{Name}Changed.
            if (!Equals(old, value) && Widget is ICallbackSource source && source.Callback != null)
            {
                var changed = source.Callback.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
                    .FirstOrDefault(m => m.Name == "On" + name + "Changed" && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType == typeof(EventArgs));
                if (changed != null && changed.GetParameters()[0].ParameterType.IsInstanceOfType(Widget))
                {
                    try
                    {
                        changed.Invoke(source.Callback, new object[] { Widget, EventArgs.Empty });
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }

        // What a property or method answers before anything was set: nothing a caller dereferences is null.
        object Default(string name, MethodInfo member)
        {
            var type = member.ReturnType;
            if (type == typeof(void))
                return null;
            if (name == "Enabled" || name == "Visible" || name == "RecurseToChildren")
                return true;
            if (name == "VisualControls" && Widget is Eto.Forms.Container container)
                return container.Controls;
            // A control that no code gives a size fills its window.
            if (name == "ClientSize" && Widget is Control sized && !(sized is Window))
                return values.TryGetValue("Size", out var size) ? size : sized.ParentWindow?.Size ?? Eto.Drawing.Size.Empty;
            // An image view that no code gives a size is as large as its image.
            if (name == "Size" && Widget is ImageView view && view.Image != null)
                return view.Image.Size;
            // Where nothing was set, the widget property's DefaultValue attribute stands in for
            // what the native control would report in Eto.Mac.
            var attribute = Widget?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetCustomAttribute<DefaultValueAttribute>();
            if (attribute?.Value != null && type.IsInstanceOfType(attribute.Value))
                return attribute.Value;
            if (attribute?.Value is IConvertible && type.IsPrimitive)
                return Convert.ChangeType(attribute.Value, type);
            if (type == typeof(string))
                return name == "Text" ? "" : null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new[] { Empty(type.GetGenericArguments()[0]) });
            if (typeof(Widget).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                && member.IsSpecialName && Property(name)?.CanWrite == false)
                return Activator.CreateInstance(type);
            return Empty(type);
        }

        static object Empty(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(Nullable.GetUnderlyingType(type) ?? type);
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                var item = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                var list = typeof(List<>).MakeGenericType(item);
                if (type.IsAssignableFrom(list))
                    return Activator.CreateInstance(list);
                if (!type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
                    return Activator.CreateInstance(type);
            }
            return null;
        }
    }

    /// <summary>The members of one handler whose behaviour matters; the bag answers the rest.</summary>
    internal abstract class HandlerPart
    {
        internal HandlerBag Bag;

        public virtual object ControlObject => null;

        protected Widget Widget => Bag.Widget;

        protected object Callback => ((ICallbackSource)Widget).Callback;
    }
}
