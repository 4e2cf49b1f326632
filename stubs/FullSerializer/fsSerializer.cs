// Replacement for FullSerializer's fsSerializer (outside code): writes public fields and read/write
// properties by reflection, "$type" where the runtime type differs from the declared one, "$id" and
// "$ref" for shared references, and hands the types of added direct converters to them. Failures
// come back in the fsResult, never thrown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FullSerializer
{
    public class fsSerializer
    {
        private const string TypeKey = "$type";
        private const string IdKey = "$id";
        private const string RefKey = "$ref";
        private const string ContentKey = "$content";
        private static readonly string[] MetadataKeys = { TypeKey, IdKey, RefKey, "$version" };
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>The "$id" of each object written (or read) so far by this thread's outermost call.</summary>
        [ThreadStatic] private static Dictionary<object, long> _written;
        [ThreadStatic] private static Dictionary<long, object> _read;

        private readonly List<fsDirectConverter> _converters = new List<fsDirectConverter>();

        public void AddConverter(fsDirectConverter converter)
        {
            converter.Serializer = this;
            _converters.Add(converter);
        }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            return TrySerialize(typeof(T), instance, out data);
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object boxed = instance;
            var result = TryDeserialize(data, typeof(T), ref boxed);
            instance = boxed is T ? (T)boxed : default(T);
            return result;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            bool outer = _read == null;
            if (outer) _read = new Dictionary<long, object>();
            try
            {
                var deserialized = Deserialize(data, storageType, ref result);
                Remember(data, result);
                return deserialized;
            }
            catch (Exception e)
            {
                return fsResult.Fail(storageType + ": " + e.Message);
            }
            finally
            {
                if (outer) _read = null;
            }
        }

        /// <summary>
        /// Removes "$type", "$id", "$ref" and "$version" everywhere and unwraps "$content". A "$ref"
        /// gives way to a copy of the value it names, or null inside that value (a cycle).
        /// </summary>
        public static void StripDeserializationMetadata(ref fsData data)
        {
            Strip(ref data, new Dictionary<long, fsData>());
        }

        private static void Strip(ref fsData data, Dictionary<long, fsData> stripped)
        {
            var dictionary = data.AsDictionary;
            fsData content;
            if (dictionary != null && dictionary.TryGetValue(RefKey, out content))
            {
                if (!stripped.TryGetValue((long)content.Value, out data)) data = fsData.Null;
                return;
            }
            if (dictionary != null && dictionary.TryGetValue(IdKey, out content))
            {
                dictionary.Remove(IdKey);
                Strip(ref data, stripped);
                stripped[(long)content.Value] = data;
                return;
            }
            if (dictionary != null && dictionary.TryGetValue(ContentKey, out content))
            {
                data = content;
                Strip(ref data, stripped);
                return;
            }
            if (dictionary != null)
            {
                foreach (var key in MetadataKeys) dictionary.Remove(key);
                foreach (var key in dictionary.Keys.ToList())
                {
                    var member = dictionary[key];
                    Strip(ref member, stripped);
                    dictionary[key] = member;
                }
            }
            var list = data.AsList;
            for (int i = 0; list != null && i < list.Count; i++)
            {
                var item = list[i];
                Strip(ref item, stripped);
                list[i] = item;
            }
        }

        internal fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = fsData.Null;
            if (instance == null) return fsResult.Success;
            var type = instance.GetType();
            // An object is numbered on its first write ("$id") and written as {"$ref": id} when met again.
            bool tracked = !type.IsValueType && !IsScalar(type);
            bool outer = _written == null;
            if (outer) _written = new Dictionary<object, long>(ReferenceEqualityComparer.Instance);
            long id;
            if (tracked && _written.TryGetValue(instance, out id))
            {
                data = new fsData(new Dictionary<string, fsData> { { RefKey, new fsData(id) } });
                return fsResult.Success;
            }
            id = _written.Count;
            if (tracked) _written[instance] = id;
            try
            {
                var result = Serialize(type, instance, out data);
                var typed = new Dictionary<string, fsData>();
                if (type != (Nullable.GetUnderlyingType(storageType) ?? storageType)) typed[TypeKey] = new fsData(type.FullName);
                // Every reference-type object that is not a string gets "$id", even when nothing
                // refers to it again, unlike FullSerializer, which adds "$id" only to objects that
                // a later "$ref" names.
                if (tracked) typed[IdKey] = new fsData(id);
                if (typed.Count > 0)
                {
                    // An object takes "$type" and "$id" as its first keys; any other value is wrapped in "$content".
                    var members = data.AsDictionary;
                    if (members == null || DictionaryTypes(type) != null) typed[ContentKey] = data;
                    else foreach (var pair in members) typed[pair.Key] = pair.Value;
                    data = new fsData(typed);
                }
                return result;
            }
            catch (Exception e)
            {
                return fsResult.Fail(type + ": " + e.Message);
            }
            finally
            {
                if (outer) _written = null;
            }
        }

        private fsResult Serialize(Type type, object instance, out fsData data)
        {
            var converter = FindConverter(type);
            if (converter != null) return converter.TrySerialize(instance, out data);
            if (IsScalar(type))
            {
                data = WriteScalar(instance);
                return fsResult.Success;
            }

            var result = fsResult.Success;
            fsData item;
            var keyValue = DictionaryTypes(type);
            if (keyValue != null)
            {
                var entries = new Dictionary<string, fsData>();
                foreach (DictionaryEntry entry in (IDictionary)instance)
                {
                    result += TrySerialize(keyValue[1], entry.Value, out item);
                    // Every key is written as its invariant text, so every dictionary becomes a
                    // JSON object, unlike FullSerializer, which writes a dictionary whose keys do
                    // not serialize to strings as a list of key and value entries.
                    entries[Convert.ToString(entry.Key, Invariant)] = item;
                }
                data = new fsData(entries);
                return result;
            }
            var elementType = ElementType(type);
            if (elementType != null)
            {
                var items = new List<fsData>();
                foreach (var element in (IEnumerable)instance)
                {
                    result += TrySerialize(elementType, element, out item);
                    items.Add(item);
                }
                data = new fsData(items);
                return result;
            }

            var fields = new Dictionary<string, fsData>();
            foreach (var member in Members(type))
            {
                result += TrySerialize(MemberType(member), GetValue(member, instance), out item);
                fields[member.Name] = item;
            }
            data = new fsData(fields);
            return result;
        }

        private fsResult Deserialize(fsData data, Type type, ref object instance)
        {
            bool nullable = !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var dictionary = data.AsDictionary;
            fsData typeName, content;
            if (dictionary != null && dictionary.TryGetValue(RefKey, out content))
            {
                instance = _read[(long)content.Value];
                return fsResult.Success;
            }
            if (dictionary != null && dictionary.TryGetValue(TypeKey, out typeName))
            {
                var actual = FindType(typeName.Value as string);
                if (actual == null || !type.IsAssignableFrom(actual))
                    return fsResult.Fail("\"" + typeName.Value + "\" is not a known " + type);
                if (instance != null && instance.GetType() != actual) instance = null;
                type = actual;
            }
            if (dictionary != null && dictionary.TryGetValue(ContentKey, out content)) data = content;
            if (data.Value == null)
            {
                instance = null;
                return nullable ? fsResult.Success : fsResult.Fail("null for " + type);
            }

            var converter = FindConverter(type);
            if (converter != null)
            {
                if (data.AsDictionary == null) return fsResult.Fail("no object for " + type);
                if (instance == null) instance = converter.CreateInstance(data, type);
                return converter.TryDeserialize(data.AsDictionary, ref instance);
            }
            if (type == typeof(object))
            {
                instance = ToPlain(data);
                return fsResult.Success;
            }
            if (IsScalar(type))
            {
                instance = ReadScalar(data.Value, type);
                return instance != null ? fsResult.Success : fsResult.Fail(Describe(data) + " does not fit " + type);
            }

            var result = fsResult.Success;
            var keyValue = DictionaryTypes(type);
            if (keyValue != null)
            {
                if (data.AsDictionary == null) return fsResult.Fail(Describe(data) + " does not fit " + type);
                var target = (IDictionary)Activator.CreateInstance(Concrete(type, typeof(Dictionary<,>).MakeGenericType(keyValue)));
                foreach (var pair in data.AsDictionary)
                {
                    object value = null;
                    result += TryDeserialize(pair.Value, keyValue[1], ref value);
                    target[KeyFromString(pair.Key, keyValue[0])] = value;
                }
                instance = target;
                return result;
            }
            var elementType = ElementType(type);
            if (elementType != null)
            {
                if (data.AsList == null) return fsResult.Fail(Describe(data) + " does not fit " + type);
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in data.AsList)
                {
                    object value = null;
                    result += TryDeserialize(item, elementType, ref value);
                    items.Add(value);
                }
                instance = type.IsArray ? Array.CreateInstance(elementType, items.Count) : Activator.CreateInstance(Concrete(type, items.GetType()));
                if (type.IsArray) items.CopyTo((Array)instance, 0);
                else if (instance is IList) foreach (var item in items) ((IList)instance).Add(item);
                else
                {
                    var add = typeof(ICollection<>).MakeGenericType(elementType).GetMethod("Add");
                    foreach (var item in items) add.Invoke(instance, new[] { item });
                }
                return result;
            }

            if (data.AsDictionary == null) return fsResult.Fail(Describe(data) + " does not fit " + type);
            if (instance == null) instance = Activator.CreateInstance(type, true);
            Remember(data, instance);
            foreach (var member in Members(type))
            {
                fsData field;
                if (!data.AsDictionary.TryGetValue(member.Name, out field)) continue;
                object value = null;
                var fieldResult = TryDeserialize(field, MemberType(member), ref value);
                if (fieldResult.Succeeded) SetValue(member, instance, value);
                result += fieldResult;
            }
            return result;
        }

        /// <summary>Keeps what was read under its "$id", before its members when it has any, for a "$ref" to it.</summary>
        private static void Remember(fsData data, object instance)
        {
            fsData id;
            if (data.AsDictionary != null && data.AsDictionary.TryGetValue(IdKey, out id)) _read[(long)id.Value] = instance;
        }

        private fsDirectConverter FindConverter(Type type)
        {
            return _converters.FirstOrDefault(converter => converter.ModelType.IsAssignableFrom(type));
        }

        private static Type FindType(string name)
        {
            if (name == null) return null;
            var type = Type.GetType(name);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (type == null) type = assembly.GetType(name);
            return type;
        }

        private static Type Concrete(Type type, Type fallback)
        {
            return type.IsInterface || type.IsAbstract ? fallback : type;
        }

        /// <summary>
        /// Takes every public non-readonly instance field and every public get/set property without
        /// index parameters, and reads no attributes, unlike FullSerializer, which also takes
        /// members marked SerializeField or fsProperty, skips members marked NonSerialized or
        /// fsIgnore, and by default leaves out properties that are not auto-properties.
        /// </summary>
        private static IEnumerable<MemberInfo> Members(Type type)
        {
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(field => !field.IsInitOnly);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.GetGetMethod() != null && property.GetSetMethod() != null
                                   && property.GetIndexParameters().Length == 0);
            return fields.Cast<MemberInfo>().Concat(properties);
        }

        private static Type MemberType(MemberInfo member)
        {
            var field = member as FieldInfo;
            return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetValue(MemberInfo member, object instance)
        {
            var field = member as FieldInfo;
            return field != null ? field.GetValue(instance) : ((PropertyInfo)member).GetValue(instance);
        }

        private static void SetValue(MemberInfo member, object instance, object value)
        {
            var field = member as FieldInfo;
            if (field != null) field.SetValue(instance, value);
            else ((PropertyInfo)member).SetValue(instance, value);
        }

        private static bool IsScalar(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static Type[] DictionaryTypes(Type type)
        {
            var generic = type.IsInterface && type.IsGenericType ? new[] { type } : new Type[0];
            var dictionary = generic.Concat(type.GetInterfaces()).FirstOrDefault(candidate => candidate.IsGenericType
                && candidate.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary == null ? null : dictionary.GetGenericArguments();
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            var generic = type.IsInterface && type.IsGenericType ? new[] { type } : new Type[0];
            var enumerable = generic.Concat(type.GetInterfaces()).FirstOrDefault(candidate => candidate.IsGenericType
                && candidate.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null) return enumerable.GetGenericArguments()[0];
            return typeof(IEnumerable).IsAssignableFrom(type) ? typeof(object) : null;
        }

        private static fsData WriteScalar(object value)
        {
            if (value is bool || value is string) return new fsData(value);
            if (value is Enum) return new fsData(value.ToString());
            if (value is DateTime) return new fsData(((DateTime)value).ToString("o", Invariant));
            // Through its shortest text, so 0.1f is written as 0.1 rather than 0.10000000149011612.
            if (value is float) return new fsData(double.Parse(((float)value).ToString("R", Invariant), Invariant));
            if (value is double || value is decimal) return new fsData(Convert.ToDouble(value, Invariant));
            return new fsData(Convert.ToInt64(value, Invariant));
        }

        /// <summary>The value as the scalar type, or null when it does not fit.</summary>
        private static object ReadScalar(object value, Type type)
        {
            var text = value as string;
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return value as bool?;
            if (type == typeof(DateTime)) return text != null ? (object)DateTime.Parse(text, Invariant, DateTimeStyles.RoundtripKind) : null;
            object parsed;
            if (type.IsEnum && text != null) return Enum.TryParse(type, text, out parsed) ? parsed : null;
            if (type.IsEnum) return value is long ? Enum.ToObject(type, (long)value) : null;
            bool floating = type == typeof(float) || type == typeof(double) || type == typeof(decimal);
            if (value is long || floating && value is double || value is double && (double)value == Math.Floor((double)value))
                return Convert.ChangeType(value, type, Invariant);
            return null;
        }

        private static object KeyFromString(string key, Type type)
        {
            return type.IsEnum ? Enum.Parse(type, key) : Convert.ChangeType(key, type, Invariant);
        }

        /// <summary>A value read without a type: bool, long, double, string, List or Dictionary of object.</summary>
        private static object ToPlain(fsData data)
        {
            if (data.AsDictionary != null) return data.AsDictionary.ToDictionary(pair => pair.Key, pair => ToPlain(pair.Value));
            if (data.AsList != null) return data.AsList.Select(ToPlain).ToList();
            return data.Value;
        }

        private static string Describe(fsData data)
        {
            return fsJsonPrinter.CompressedJson(data);
        }
    }
}
