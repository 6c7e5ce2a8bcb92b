using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace MetaUI;

/// <summary>
/// A node of a settings tree: a value kept as text, an object whose children are its members,
/// or a list whose children are its elements. Parent and the owning MetaSettings are not
/// serialized; Init links them again.
/// </summary>
public class MetaSetting
{
	public string Name { get; set; }

	public MetaSettingType Type { get; set; }

	/// <summary>The value as invariant text; null for objects and lists.</summary>
	public string ValueStr { get; set; }

	public List<MetaSetting> Children { get; set; }

	[JsonIgnore]
	public MetaSetting Parent { get; set; }

	[JsonIgnore]
	MetaSettings owner;

	public MetaSetting this[string name] => GetSetting(name);

	public MetaSetting GetSetting(string name) => Children?.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

	public T GetValue<T>() => (T)ToValue(ValueStr, typeof(T));

	/// <summary>Raised after SetValue changes this node's value.</summary>
	public event SettingChangedHandler OnChange;

	public void SetValue(object value)
	{
		ValueStr = ToText(value);
		OnChange?.Invoke(this);
		owner?.FireSettingChanged(this);
	}

	public void AddChild(MetaSetting child)
	{
		(Children ??= new List<MetaSetting>()).Add(child);
		child.Parent = this;
		child.Init(owner);
	}

	/// <summary>
	/// Puts the node in place of the child of the same name. Unless reset is set, the values of
	/// the old child's members that the new one also has are kept.
	/// </summary>
	public void AddWithChildren(MetaSetting node, bool reset)
	{
		var old = GetSetting(node.Name);
		if (old != null)
		{
			if (!reset && old.Children != null && node.Children != null)
			{
				foreach (var child in node.Children)
				{
					var kept = old.GetSetting(child.Name);
					if (kept != null && kept.Type == child.Type)
						child.ValueStr = kept.ValueStr;
				}
			}
			Children.Remove(old);
		}
		AddChild(node);
	}

	/// <summary>
	/// Copies name, type, value and (deep) children into the given node.
	/// </summary>
	public MetaSetting Copy(MetaSetting into, bool includeParent)
	{
		into.Name = Name;
		into.Type = Type;
		into.ValueStr = ValueStr;
		into.Children = Children?.Select(c => c.Copy(new MetaSetting(), false)).ToList();
		into.Children?.ForEach(c => c.Parent = into);
		if (includeParent)
			into.Parent = Parent;
		return into;
	}

	/// <summary>
	/// Links each node to its parent and to the settings that own the tree.
	/// </summary>
	public void Init(MetaSettings settings)
	{
		owner = settings;
		if (Children == null)
			return;
		foreach (var child in Children)
		{
			child.Parent = this;
			child.Init(settings);
		}
	}

	/// <summary>
	/// Builds the children from the members of the object.
	/// </summary>
	public void Load(Type type, object source)
	{
		Children = new List<MetaSetting>();
		if (source is IList list)
		{
			Type = MetaSettingType.List;
			foreach (var element in list)
				AddChild(FromValue(element?.GetType().Name, element?.GetType() ?? typeof(object), element));
			return;
		}
		foreach (var property in Members(source?.GetType() ?? type))
			AddChild(FromValue(property.Name, property.PropertyType, property.GetValue(source)));
	}

	/// <summary>
	/// Writes the values back into the members of the same names. A list is refilled with new
	/// elements of its element type.
	/// </summary>
	public void Save(object target)
	{
		if (target == null || Children == null)
			return;
		if (target is IList list)
		{
			var elementType = target.GetType().IsArray ? target.GetType().GetElementType() : target.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
			list.Clear();
			foreach (var child in Children)
				list.Add(child.Create(elementType));
			return;
		}
		foreach (var property in Members(target.GetType()))
		{
			var child = GetSetting(property.Name);
			if (child == null)
				continue;
			var current = property.GetValue(target);
			if (child.Children != null && current != null)
				child.Save(current);
			else if (property.CanWrite)
				property.SetValue(target, child.Create(property.PropertyType));
		}
	}

	object Create(Type type)
	{
		if (Children == null)
			return ToValue(ValueStr, type);
		var value = Activator.CreateInstance(type);
		Save(value);
		return value;
	}

	static MetaSetting FromValue(string name, Type type, object value)
	{
		var node = new MetaSetting { Name = name, Type = TypeOf(type) };
		if (node.Type != MetaSettingType.None && node.Type != MetaSettingType.List)
			node.ValueStr = ToText(value);
		else if (value != null)
			node.Load(type, value);
		return node;
	}

	static IEnumerable<PropertyInfo> Members(Type type)
	{
		var optOut = type.GetCustomAttribute<MetaSettingOptionAttribute>()?.Inclusion == MemberInclusion.OptOut;
		return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
			.Where(p => optOut ? !p.IsDefined(typeof(MetaSettingIgnoreAttribute)) : p.IsDefined(typeof(SettingAttribute)));
	}

	static MetaSettingType TypeOf(Type type)
	{
		type = Nullable.GetUnderlyingType(type) ?? type;
		if (type == typeof(string) || type.IsEnum)
			return MetaSettingType.String;
		if (type == typeof(TimeSpan))
			return MetaSettingType.Timespan;
		if (type == typeof(DateTime))
			return MetaSettingType.DateTime;
		if (typeof(IList).IsAssignableFrom(type))
			return MetaSettingType.List;
		switch (System.Type.GetTypeCode(type))
		{
			case TypeCode.Boolean: return MetaSettingType.Bool;
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.Int16: return MetaSettingType.Int16;
			case TypeCode.Int32: return MetaSettingType.Int32;
			case TypeCode.Int64: return MetaSettingType.Int64;
			case TypeCode.UInt16: return MetaSettingType.UInt16;
			case TypeCode.UInt32: return MetaSettingType.UInt32;
			case TypeCode.UInt64: return MetaSettingType.UInt64;
			case TypeCode.Single: return MetaSettingType.Float;
			case TypeCode.Double: return MetaSettingType.Double;
			case TypeCode.Decimal: return MetaSettingType.Decimal;
			default: return MetaSettingType.None;
		}
	}

	static string ToText(object value)
	{
		switch (value)
		{
			case null: return null;
			case TimeSpan span: return span.ToString("c", CultureInfo.InvariantCulture);
			case DateTime time: return time.ToString("o", CultureInfo.InvariantCulture);
			case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
			default: return value.ToString();
		}
	}

	static object ToValue(string text, Type type)
	{
		var target = Nullable.GetUnderlyingType(type) ?? type;
		if (text == null)
			return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
		if (target == typeof(string) || target == typeof(object))
			return text;
		if (target.IsEnum)
			return Enum.Parse(target, text);
		if (target == typeof(TimeSpan))
			return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
		if (target == typeof(DateTime))
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
	}
}
