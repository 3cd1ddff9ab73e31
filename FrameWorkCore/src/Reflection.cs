/*
 * Turns type names into IReflection objects and reads or writes their public properties, directly
 * or as text. CreateObject looks the name up with Type.GetType, then in each assembly added
 * through RegisterExternalAssembly, and calls a public parameterless constructor. Every property
 * lookup goes through RetrievePropertyInfo and CheckProperty. Only public readable and writable
 * properties of string or value type pass, optionally of one exact type, and only if the object's
 * filter for them is below a threshold. ValueToString and StringToValue convert supported values
 * to and from text. The static assembly list is shared by all callers, so assemblies must be
 * registered before their types can be found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;


/// <summary>
/// Property name and its value.
/// </summary>
public struct PropVal {

	public string prop;
	public object val;


	public PropVal(string _prop, object _val) {
		prop = _prop;
		val = _val;
	}

}


/// <summary>
/// Property name and its value as string.
/// </summary>
public struct PropStringVal {

	public string prop;
	public string stringVal;


	public PropStringVal(string _prop, string _stringVal) {
		prop = _prop;
		stringVal = _stringVal;
	}

}


/// <summary>
/// Wraps a property info so it can be looked up once and used repeatedly.
/// </summary>
public struct PropertyHandler {

	public PropertyInfo pinfo;


	public PropertyHandler(PropertyInfo _pinfo) {
		pinfo = _pinfo;
	}


	public bool IsValid() {
		return pinfo != null;
	}

}


/// <summary>
/// Helper functions to create IReflection objects by type name and to read/write their public properties,
/// also as strings.
/// </summary>
public class Reflection {

	/// <summary>
	/// RESERVED_VALS holds the three marker strings so IsReservedVal can tell them apart from real
	/// values. ValueToString returns VAL_NULL for null and VAL_ERR for a type it cannot convert.
	/// </summary>
	public static readonly string VAL_NULL = "#null";
	public static readonly string VAL_ERR = "#err";
	public static readonly string VAL_DIFF = "#diff";
	public static readonly string[] RESERVED_VALS = new string[] { VAL_NULL, VAL_ERR, VAL_DIFF };

	/// <summary>
	/// Splitting only on the comma leaves spaces inside the parts: "3, 4" gives "3" and " 4".
	/// int.TryParse and float.TryParse allow leading and trailing white space, so such text still
	/// parses.
	/// </summary>
	static char[] sSeparators = new char[] { ',' };
	/// <summary>
	/// Searched in the order the assemblies were registered; the Contains check keeps each assembly
	/// in the list once.
	/// </summary>
	static List<Assembly> sExternalAssemblies = new List<Assembly>();


	//===== types =====


	public static bool IsReservedVal(string val) {
		foreach (string reserved in RESERVED_VALS) {
			if (val.Equals(reserved))
				return true;
		}
		return false;
	}


	/// <summary>
	/// Registers the assembly of the given type, so its types can be found by name.
	/// </summary>
	public static void RegisterExternalAssembly(Type _type) {
		Assembly assembly = _type.GetTypeInfo().Assembly;
		if (!sExternalAssemblies.Contains(assembly))
			sExternalAssemblies.Add(assembly);
	}


	/// <summary>
	/// Returns names of the given type and all its sub types that have a public parameterless constructor.
	/// </summary>
	public static string[] GetAllSubTypes(Type _type) {
		List<string> typeNames = new List<string>();
		// Returns an empty array unless _type implements IReflection. IsSubclassOf never matches
		// the type itself, so _type is added only through the explicit constructor check above.
		// Only short names are collected, not namespace-qualified ones.
		if (IsIReflection(_type)) {
			if (GetPublicConstructorWithoutParameters(_type) != null)
				typeNames.Add(_type.Name);
			foreach (Type type in typeof(IReflection).GetTypeInfo().Assembly.ExportedTypes) {
				if (type.GetTypeInfo().IsSubclassOf(_type) && GetPublicConstructorWithoutParameters(type) != null)
					typeNames.Add(type.Name);
			}
			foreach (Assembly assembly in sExternalAssemblies) {
				foreach (Type type in assembly.ExportedTypes) {
					if (type.GetTypeInfo().IsSubclassOf(_type) && GetPublicConstructorWithoutParameters(type) != null)
						typeNames.Add(type.Name);
				}
			}
		}
		return typeNames.ToArray();
	}


	/// <summary>
	/// Creates an object of the given type name, also searching registered assemblies. Returns null on failure.
	/// </summary>
	public static IReflection CreateObject(string _typeName) {
		// If Type.GetType finds nothing, the registered assemblies are tried in turn and the first
		// match wins. Assembly.GetType expects the namespace-qualified name.
		Type type = Type.GetType(_typeName);
		if (type == null) {
			foreach (Assembly assembly in sExternalAssemblies) {
				type = assembly.GetType(_typeName);
				if (type != null)
					break;
			}
		}
		// Returns null for an unknown type, a type that does not implement IReflection, or one
		// without a public parameterless constructor.
		if (type == null || !IsIReflection(type))
			return null;
		ConstructorInfo constructor = GetPublicConstructorWithoutParameters(type);
		if (constructor == null)
			return null;
		return constructor.Invoke(new object[0]) as IReflection;
	}


	/// <summary>
	/// Gives the short runtime type name, or VAL_NULL when there is no object.
	/// </summary>
	public static string GetTypeName(IReflection _obj) {
		if (_obj != null)
			return _obj.GetType().Name;
		return VAL_NULL;
	}


	//===== properties =====


	public static PropertyHandler GetProperty(IReflection _obj, string _prop) {
		// The handler is invalid (pinfo null) when the property is missing or fails CheckProperty,
		// so IsValid should be checked before reusing it.
		return new PropertyHandler(RetrievePropertyInfo(_obj, _prop, null, PropertyFilter.FullFilter));
	}


	public static object GetPropertyValue(IReflection _obj, string _prop) {
		PropertyInfo propInfo = RetrievePropertyInfo(_obj, _prop, null, PropertyFilter.FullFilter);
		// Null means the property was not found, was filtered out, or really holds null; callers
		// cannot tell these cases apart.
		if (propInfo != null)
			return propInfo.GetValue(_obj, null);
		return null;
	}


	public static string GetPropertyStringValue(IReflection _obj, string _prop) {
		object val = GetPropertyValue(_obj, _prop);
		// Returns null, not VAL_NULL, when GetPropertyValue gives null.
		if (val != null)
			return ValueToString(val);
		return null;
	}


	public static bool SetPropertyValue(IReflection _obj, PropertyHandler _prop, object _valObj) {
		// The value's runtime type must equal the property type exactly, with no conversion.
		// Passing the int 5 to a float property returns false and leaves the property unchanged.
		if (_obj == null || !_prop.IsValid() || _valObj == null || _valObj.GetType() != _prop.pinfo.PropertyType)
			return false;
		_prop.pinfo.SetValue(_obj, _valObj, null);
		return true;
	}


	public static bool SetPropertyValue(IReflection _obj, string _prop, object _valObj) {
		PropertyInfo propInfo = RetrievePropertyInfo(_obj, _prop, null, PropertyFilter.FullFilter);
		if (propInfo == null)
			return false;
		// Same exact-type rule as the overload above, but the property is looked up by name on
		// every call.
		if (_valObj == null || propInfo.PropertyType != _valObj.GetType())
			return false;
		propInfo.SetValue(_obj, _valObj, null);
		return true;
	}


	public static bool SetPropertyStringValue(IReflection _obj, string _prop, string _valStr) {
		PropertyInfo propInfo = RetrievePropertyInfo(_obj, _prop, null, PropertyFilter.FullFilter);
		if (propInfo == null)
			return false;
		// Text that StringToValue cannot parse for the property type gives null, so nothing is
		// written and false is returned.
		object val = StringToValue(_valStr, propInfo.PropertyType);
		if (val == null)
			return false;
		propInfo.SetValue(_obj, val, null);
		return true;
	}


	public static List<string> GetProperties(IReflection _obj, Type _onlyOfType, PropertyFilter _filterFrom) {
		List<string> props = new List<string>();
		// GetRuntimeProperties also returns non-public and read-only properties; CheckProperty
		// drops them. The same walk is used by the next four methods.
		foreach (PropertyInfo propInfo in _obj.GetType().GetRuntimeProperties()) {
			if (CheckProperty(propInfo, _obj, _onlyOfType, _filterFrom))
				props.Add(propInfo.Name);
		}
		return props;
	}


	public static List<PropVal> GetPropVals(IReflection _obj, Type _onlyOfType, PropertyFilter _filterFrom) {
		List<PropVal> propVals = new List<PropVal>();
		foreach (PropertyInfo propInfo in _obj.GetType().GetRuntimeProperties()) {
			if (CheckProperty(propInfo, _obj, _onlyOfType, _filterFrom))
				propVals.Add(new PropVal(propInfo.Name, propInfo.GetValue(_obj, null)));
		}
		return propVals;
	}


	public static List<PropStringVal> GetPropStringVals(IReflection _obj, Type _onlyOfType, PropertyFilter _filterFrom) {
		List<PropStringVal> propStringVals = new List<PropStringVal>();
		foreach (PropertyInfo propInfo in _obj.GetType().GetRuntimeProperties()) {
			if (CheckProperty(propInfo, _obj, _onlyOfType, _filterFrom))
				propStringVals.Add(new PropStringVal(propInfo.Name, ValueToString(propInfo.GetValue(_obj, null))));
		}
		return propStringVals;
	}


	/// <summary>
	/// Sets all properties of the given type to the given value.
	/// </summary>
	public static void SetVals(IReflection _obj, Type _onlyOfType, object _val) {
		// With _onlyOfType null, every property that passes CheckProperty gets _val. The value
		// must therefore be assignable to each of them, or SetValue throws.
		foreach (PropertyInfo propInfo in _obj.GetType().GetRuntimeProperties()) {
			if (CheckProperty(propInfo, _obj, _onlyOfType, PropertyFilter.FullFilter))
				propInfo.SetValue(_obj, _val, null);
		}
	}


	/// <summary>
	/// Sets all properties of the given type that currently hold the old value to the new value.
	/// </summary>
	public static void ReplaceVals(IReflection _obj, Type _onlyOfType, object _oldVal, object _newVal) {
		foreach (PropertyInfo propInfo in _obj.GetType().GetRuntimeProperties()) {
			// Uses the boxed value's Equals, so types must match: an int 0 does not equal a float
			// 0. _oldVal must not be null.
			if (CheckProperty(propInfo, _obj, _onlyOfType, PropertyFilter.FullFilter) && _oldVal.Equals(propInfo.GetValue(_obj, null)))
				propInfo.SetValue(_obj, _newVal, null);
		}
	}


	public static bool IsRefProp(IReflection _obj, string _prop) {
		// True only if the property passes CheckProperty and is exactly of type Ref.
		return RetrievePropertyInfo(_obj, _prop, typeof(Ref), PropertyFilter.FullFilter) != null;
	}


	//===== conversion =====


	public static string ValueToString(object _valObj) {
		// Checks run in order and the first match wins; long or double fall through to VAL_ERR.
		// Floats use invariant formatting, so 1.5f always gives "1.5". Vector2I (3, 4) gives "3,
		// 4", which StringToValue can read back.
		if (_valObj == null)
			return VAL_NULL;
		if (_valObj is string)
			return (string)_valObj;
		if (_valObj is int)
			return _valObj.ToString();
		if (_valObj is bool)
			return (bool)_valObj ? "true" : "false";
		if (_valObj is float)
			return ((float)_valObj).ToString(NumberFormatInfo.InvariantInfo);
		if (_valObj is Vector2I) {
			Vector2I vec = (Vector2I)_valObj;
			return vec.x.ToString() + ", " + vec.y.ToString();
		}
		if (_valObj is Vector2F) {
			Vector2F vec = (Vector2F)_valObj;
			return vec.x.ToString(NumberFormatInfo.InvariantInfo) + ", " + vec.y.ToString(NumberFormatInfo.InvariantInfo);
		}
		if (_valObj is RGBColor) {
			RGBColor color = (RGBColor)_valObj;
			return color.r.ToString() + ", " + color.g.ToString() + ", " + color.b.ToString();
		}
		if (_valObj.GetType().GetTypeInfo().IsEnum)
			return _valObj.ToString();
		if (_valObj is Ref) {
			Ref reference = (Ref)_valObj;
			return reference.id.ToString();
		}
		return VAL_ERR;
	}


	public static object StringToValue(string _str, Type _valType) {
		// Returns null for null input, text that does not parse, or an unsupported type. Bool text
		// must be exactly lowercase "true" or "false".
		if (_str == null || _valType == null)
			return null;

		if (_valType == typeof(string))
			return _str;

		if (_valType == typeof(int)) {
			int intVal;
			if (!int.TryParse(_str, out intVal))
				return null;
			return intVal;
		}

		if (_valType == typeof(bool)) {
			if (_str.Equals("true"))
				return true;
			if (_str.Equals("false"))
				return false;
			return null;
		}

		if (_valType == typeof(float)) {
			float floatVal;
			if (!float.TryParse(_str, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out floatVal))
				return null;
			return floatVal;
		}

		if (_valType == typeof(Vector2I)) {
			string[] parts = _str.Split(sSeparators);
			// A wrong number of parts skips this block and falls through to the final return null.
			if (parts.Length == 2) {
				Vector2I vec = Vector2I.Zero;
				if (!int.TryParse(parts[0], out vec.x) || !int.TryParse(parts[1], out vec.y))
					return null;
				return vec;
			}
		} else if (_valType == typeof(Vector2F)) {
			string[] parts = _str.Split(sSeparators);
			if (parts.Length == 2) {
				Vector2F vec = Vector2F.Zero;
				bool xParsed = float.TryParse(parts[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out vec.x);
				bool yParsed = float.TryParse(parts[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out vec.y);
				if (!(xParsed && yParsed))
					return null;
				return vec;
			}
		} else if (_valType == typeof(RGBColor)) {
			string[] parts = _str.Split(sSeparators);
			if (parts.Length == 3) {
				// g and b start at 0 only because the && chain may skip their TryParse calls,
				// which would leave them unassigned for the compiler. Each channel must be 0 to
				// 255, so "255, 0, 300" returns null.
				int r, g = 0, b = 0;
				bool parsed = int.TryParse(parts[0], out r) && int.TryParse(parts[1], out g) && int.TryParse(parts[2], out b)
					&& r >= 0 && r <= 255 && g >= 0 && g <= 255 && b >= 0 && b <= 255;
				if (!parsed)
					return null;
				return new RGBColor(r, g, b);
			}
		} else if (_valType.GetTypeInfo().IsEnum) {
			try {
				// Enum names match case-insensitively, so "red" finds Red.
				return Enum.Parse(_valType, _str, true);
			} catch (ArgumentException) {
				return null;
			}
		} else if (_valType == typeof(Ref)) {
			int id;
			// Never returns null for Ref: text that is not a number gives a Ref with id -1.
			return new Ref(int.TryParse(_str, out id) ? id : -1);
		}

		return null;
	}


	//===== helpers =====


	static bool IsIReflection(Type _type) {
		// Walks the interfaces the type implements and compares each with IReflection.
		foreach (Type interfaceType in _type.GetTypeInfo().ImplementedInterfaces) {
			if (interfaceType == typeof(IReflection))
				return true;
		}
		return false;
	}


	static ConstructorInfo GetPublicConstructorWithoutParameters(Type _type) {
		// DeclaredConstructors lists only this type's own constructors; the first public one with
		// no parameters is returned.
		foreach (ConstructorInfo constructor in _type.GetTypeInfo().DeclaredConstructors) {
			if (constructor.IsPublic && constructor.GetParameters().Length == 0)
				return constructor;
		}
		return null;
	}


	static PropertyInfo RetrievePropertyInfo(IReflection _obj, string _prop, Type _onlyOfType, PropertyFilter _filterFrom) {
		if (_obj == null)
			return null;
		PropertyInfo propInfo = _obj.GetType().GetRuntimeProperty(_prop);
		// A missing property reaches CheckProperty as null and is rejected there.
		if (!CheckProperty(propInfo, _obj, _onlyOfType, _filterFrom))
			return null;
		return propInfo;
	}


	// only public read/write properties of value type or string, optionally of a specific type, not filtered out by the object
	static bool CheckProperty(PropertyInfo _propInfo, IReflection _obj, Type _onlyOfType, PropertyFilter _filterFrom) {
		if (_propInfo == null)
			return false;
		if (!_propInfo.CanRead || !_propInfo.CanWrite)
			return false;
		// A property with a private or protected accessor is rejected even when it can be read and
		// written.
		if (!_propInfo.GetMethod.IsPublic || !_propInfo.SetMethod.IsPublic)
			return false;
		// Rejects reference types other than string.
		if (_propInfo.PropertyType != typeof(string) && !_propInfo.PropertyType.GetTypeInfo().IsValueType)
			return false;
		if (_onlyOfType != null && _propInfo.PropertyType != _onlyOfType)
			return false;
		// A property is kept only while the object's filter value for it ranks below _filterFrom,
		// so the caller chooses the cutoff.
		if (_obj.GetPropertyFilter(_propInfo.Name) >= _filterFrom)
			return false;
		return true;
	}


}
