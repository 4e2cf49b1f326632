using System;
using System.Reflection;
using System.Collections;
using allalor.common.typeregistry;
using allalor.common.utils;

namespace Snowstorm.Serialization.Amf
{
    /// <summary>
    /// Static utility class to deep clones arbitrary objects using reflection.
    /// Note: Fields and properties marked with TransientAttribute are not cloned.
    ///
    /// See: http://stackoverflow.com/questions/78536/cloning-objects-in-c-sharp
    /// </summary>
    public static class Cloner
    {
        /// <summary>
        /// Default clone method. Simply clones all public field/properties.
        /// </summary>
        /// <exception cref="System.NotImplementedException">This exception is thrown when we encounter a type that we 
        /// forgot to implement. Simple types, ValueTypes, arrays, lists, dictionaries and objects are supported,
        /// but not other collections or multi-dimensional arrays.</exception>
        /// <param name="obj">the object instance to clone</param>
        /// <typeparam name="T"></typeparam>
        public static T Clone<T>(T obj) where T : class
        {
            // Public-only binding is applied to every nested object as well, since the flags are
            // passed down unchanged.
            return CloneImpl(obj, BindingFlags.Instance | BindingFlags.Public) as T;
        }

        /// <summary>
        ///  Full method where we can customize the bindings for eg, public, or non public.
        ///  The other overloads clones with public binding only.
        /// </summary>
        /// <exception cref="System.NotImplementedException">This exception is thrown when we encounter a type that we 
        /// forgot to implement. Simple types, ValueTypes, arrays, lists, dictionaries and objects are supported,
        /// but not other collections or multi-dimensional arrays.</exception>
        /// <param name="obj">the object instance to clone</param>
        /// <param name="bindingAttr">which properties / fields of the type to clone</param>
        /// <typeparam name="T"></typeparam>
        public static T Clone<T>(T obj, BindingFlags bindingAttr) where T : class
        {
            // bindingAttr is passed down unchanged, so it decides which members are copied at
            // every level of the graph.
            return CloneImpl(obj, bindingAttr) as T;
        }

        /// <summary>
        /// Performce the cloning operation on any type of object.
        /// </summary>
        private static object CloneImpl(object obj, BindingFlags bindingAttr)
        {
            // clone() can handle null values.
            if (obj == null)
                return null;

            // Graphs must be acyclic. No visited set is kept, so an instance reachable twice
            // becomes two copies, and a cycle recurses until the stack overflows.
            object clone = null;

            Type objType = obj.GetType();

            // ValueTypes & Strings: just add.
            if (obj is ValueType || obj is string)
            {
                // Boxed structs are copied as a whole, so reference fields inside a struct stay
                // shared with the source. Strings are immutable, so sharing them cannot leak
                // changes.
                clone = obj;
            }

            else if (obj is Array)
            {
                // Arrays implement IList, so this branch must come before the IList one; CloneList
                // would try to Add to a fixed-size array.
                clone = CloneArray((Array) obj, bindingAttr);
            }

            // IList and IDictionary (the two most popular collections) are handled before other IEnumerables.
            else if (obj is IList)
            {
                clone = CloneList((IList) obj, bindingAttr);
            }

            else if (obj is IDictionary)
            {
                clone = CloneDictionary((IDictionary) obj, bindingAttr);
            }

            // Here we depart from the remaining collections types...they must unfortunately be handled individually, as each
            // collection type is unique. The collections class instance creator must be found and the elements alone must be added.
            else if (obj is IEnumerable)
            {
                // string is IEnumerable too, which is why strings are caught first. Sets, queues
                // and stacks land here.
                throw new NotImplementedException(string.Format("Collection Type={0} is not clonable yet. You can make a request to the R&D departement to support it.", objType));
            }
            // atomic types & reference types
            else if (obj != null)
            {
                clone = CloneObject(obj, bindingAttr);
            }

            return clone;
        }

        /// <summary>
        /// Special clone method for arrays.
        /// </summary>
        /// <param name="array">The array to special clone.</param>
        private static object CloneArray(Array array, BindingFlags bindingAttr)
        {
            // Only single-dimension arrays: int[,] throws, while jagged int[][] has rank 1 and is
            // cloned element by element.
            if (array.Rank != 1)
                throw new NotImplementedException("Multi-dimensional arrays are not supported at this time. You can make a request to the R&D departement to support it.");

            // Array.Clone is shallow but keeps the element type and length; every slot is then
            // replaced by its deep clone.
            Array newArray = (Array)array.Clone(); // a new array instance is created...but each element in array must be cloned

            for (int i = 0; i < array.Length; ++i)
            {
                var elementValue = array.GetValue(i);
                var elementClone = CloneImpl(elementValue, bindingAttr);
                newArray.SetValue(elementClone, i);
            }

            return newArray;
        }

        /// <summary>
        /// Special clone method for lists.
        /// </summary>
        private static IList CloneList(IList list, BindingFlags bindingAttr)
        {
            // The list type needs a public constructor taking one int, used here as capacity;
            // List<T> has one. The new list must start empty because elements are appended.
            var target = (IList) Activator.CreateInstance(list.GetType(), new object[] { list.Count });

            int count = list.Count; // cache count to avoid multiple access to getter.
            for (int i = 0; i < count; ++i)
            {
                var elementValue = list[i];
                var elementClone = CloneImpl(elementValue, bindingAttr);
                target.Add(elementClone);
            }

            // Any count mismatch throws rather than returning a partial copy.
            if (list.Count != target.Count) // simple safe check fallback
            {
                string errorMessage = string.Format(@"Cloning operation failed.
Hint: An exeption here can only happen when running AOT compiled code, which meens you are currently testing an IOS or Console builds.
This problem is easily fixed by adjusting the trampoline settings of the mono AOT compiler.
Wiki: http://wiki.example/pages/viewpage.action?pageId=55150116#Rulesformulti-plateformunitydevelopement(Pitfall)-ranoutoftrampolinesoftypeX.
list={0}

result={1}", list.ListDump(), target.ListDump());
                throw new System.InvalidOperationException(errorMessage);
            }

            return target;
        }

        /// <summary>
        /// Special clone method for dictionaries.
        /// </summary>
        private static IDictionary CloneDictionary(IDictionary dictionary, BindingFlags bindingAttr)
        {
            // Requires a public Comparer property and an (int, comparer) constructor, as
            // Dictionary<TKey,TValue> has; without the property comparerProp is null and the next
            // call throws.
            var comparerProp = dictionary.GetType().GetProperty("Comparer"); // IDictionary cannot access "Comparer" through the interface
            var comparer = comparerProp.GetGetMethod().Invoke(dictionary, null);

            // Reusing the source comparer keeps key semantics, e.g. a case-insensitive dictionary
            // still treats "A" and "a" as one key.
            var target = (IDictionary)Activator.CreateInstance(dictionary.GetType(), new object[] { dictionary.Count, comparer });

            target.Clear(); // last chance to see the current elements in the target class, must be emptied before copying current dictionary values onto it

            // Adding values to target class from the original dictionary
            foreach (var key in dictionary.Keys)
            {
                // Keys are deep-cloned too, so the source key object finds an entry only when the
                // key type has value equality.
                object clonedKeyValue = CloneImpl(key, bindingAttr);
                object clonedValue = CloneImpl(dictionary[key], bindingAttr);
                target.Add(clonedKeyValue, clonedValue);
            }

            return target;
        }

        /// <summary>
        /// Special clone method for regular objects.
        /// </summary>
        private static object CloneObject(object obj, BindingFlags bindingAttr)
        {
            var objType = obj.GetType();
            // nonPublic: true allows a private or protected parameterless constructor; a type with
            // none throws MissingMethodException. Constructor side effects run before members are
            // overwritten.
            object objectClone = Activator.CreateInstance(objType, true);

            // With the default public-only flags, private fields, auto-property backing fields
            // included, are not copied; public auto-properties come through the property pass
            // below.
            var fields = objType.GetFields(bindingAttr); // to get non public

            foreach (FieldInfo fieldInfo in fields) // for each fields in the objects
            {
                // Transient members keep whatever the constructor assigned.
                if (fieldInfo.IsTransient())
                    continue;

                object fieldValue = fieldInfo.GetValue(obj);

                var clonedFieldValue = CloneImpl(fieldValue, bindingAttr);
                fieldInfo.SetValue(objectClone, clonedFieldValue);
            }

            // cloning properties
            PropertyInfo[] properties = objType.GetProperties(bindingAttr); // to get non public
            // Properties are set after fields, so a setter can overwrite a field copied above.
            // Read-only and write-only properties are skipped.
            foreach (PropertyInfo propertyInfo in properties)
            {
                // Filtering out
                bool isCloning = propertyInfo.CanWrite && propertyInfo.CanRead
                                 && !propertyInfo.IsTransient()
                                 && !propertyInfo.IsMultidimensional();

                // Skip out if cloning is not appropriate for this property
                if (!isCloning)
                    continue;

                object fieldValue = propertyInfo.GetGetMethod(true).Invoke(obj, null);

                var clonedFieldValue = CloneImpl(fieldValue, bindingAttr);
                propertyInfo.SetValue(objectClone, clonedFieldValue, null);
            }

            return objectClone;
        }

    }
}
