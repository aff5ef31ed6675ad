/*
 * Wraps one SimpleJSON node, either an object or an array, and converts between it and plain .NET
 * values. setValueById picks a conversion from the runtime type of the value. It calls itself for
 * dictionary entries and uses toString to copy wrapped elements of an ArrayList. getValueById
 * picks a conversion from a requested Type, calls itself for dictionary values and wraps nested
 * objects and arrays in new instances. GetKeys feeds the dictionary read path, and GetTypeOfKey
 * guesses a stored value's kind in the same parse order the ArrayList read uses.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

namespace Assets.DataType
{
    public class ZALDATODataTypeJSON
    {
        
        /// <summary>
        /// The root node that every method reads and writes through. It is public, so
        /// getValueById's wrapper-building and outside callers assign it directly, and setType or
        /// Parse replace it, dropping any values held before.
        /// </summary>
        public SimpleJSON.JSONNode mJSONNode;
        /// <summary>
        /// Chooses the kind of root container that a constructor or setType creates.
        /// </summary>
        public enum JSONType
        {
            JSON_OBJECT,
            JSON_ARRAY,
        };
        
        /// <summary>
        /// Starts with an empty JSON object, the only root kind that GetKeys reports keys for.
        /// </summary>
        public ZALDATODataTypeJSON()
        {
            mJSONNode = new SimpleJSON.JSONClass();
        }

        public ZALDATODataTypeJSON(JSONType type)
        {
            // Any value other than JSON_OBJECT, including an undefined integer cast to the enum,
            // yields an array root.
            if (type == JSONType.JSON_OBJECT)
            {
                mJSONNode = new SimpleJSON.JSONClass();
            }
            else
            {
                mJSONNode = new SimpleJSON.JSONArray();
            }
        }

        public ZALDATODataTypeJSON(ref ZALDATODataTypeJSON other)
        {
            
        }
        /// <summary>
        /// Discards the current node and installs an empty container of the given kind. Unlike the
        /// constructor, an undefined enum value here leaves the node untouched.
        /// </summary>
        public void setType(JSONType type)
        {
            if (type == JSONType.JSON_OBJECT)
            {
                mJSONNode = new SimpleJSON.JSONClass();
            }
            else if(type == JSONType.JSON_ARRAY)
            {
                mJSONNode = new SimpleJSON.JSONArray();
            }
        }
        
        /// <summary>
        /// Writes keyValue under id, choosing the conversion by its exact runtime type, so a
        /// subclass or an unlisted type matches no branch and writes nothing. Returns false for a
        /// null value or a caught ArgumentException. Otherwise it returns whether id is present
        /// afterwards, which for an unmatched type only shows whether id already existed.
        /// </summary>
        public bool setValueById(string id, object keyValue)
        {
            bool ret = false;

            // A null value returns false before anything is written, so an existing entry under id
            // keeps its old value.
            if (keyValue == null)
            {
                return ret;
            }

            try
            {
                if (keyValue.GetType() == typeof(int))
                {
                    mJSONNode[id].AsInt = (int)keyValue;
                }
                else if (keyValue.GetType() == typeof(uint))
                {
                    // The unchecked cast wraps values above int.MaxValue: 4294967295 is stored as
                    // -1 and 2147483648 as -2147483648.
                    mJSONNode[id].AsInt = (int)((uint)keyValue);
                }
                else if (keyValue.GetType() == typeof(double))
                {
                    mJSONNode[id].AsDouble = (double)keyValue;
                }
                else if (keyValue.GetType() == typeof(float))
                {
                    mJSONNode[id].AsFloat = (float)keyValue;
                }
                else if (keyValue.GetType() == typeof(bool))
                {
                    mJSONNode[id].AsBool = (bool)keyValue;
                }
                else if (keyValue.GetType() == typeof(string))
                {
                    // A string is assigned through the node's implicit conversion from string,
                    // while the other scalars go through the As setters.
                    mJSONNode[id] = (string)keyValue;
                }
                else if (keyValue.GetType() == typeof(long))
                {
                    // Longs are stored as doubles, which hold integers exactly only up to 2^53, so
                    // larger values may read back rounded.
                    mJSONNode[id].AsDouble = Convert.ToDouble((long)keyValue);
                }
                else if (keyValue.GetType() == typeof(ArrayList))
                {
                    // Only int, double, float, long, bool, string and wrapper elements are written. Any other
                    // element type leaves slot i unset. A null element throws
                    // NullReferenceException, which the ArgumentException handler does not catch.
                    ArrayList keyValueArrayList = (ArrayList)keyValue;
                    // A new array is filled first and only then placed under id, so any earlier
                    // value under id is replaced as a whole.
                    JSONArray jsonArray = new JSONArray();
                    for(int i = 0;i < keyValueArrayList.Count; i++)
                    {
                        object value = keyValueArrayList[i];
                        if (value.GetType() == typeof(int))
                        {
                            jsonArray[i].AsInt = (int)value;
                        }
                        else if (value.GetType() == typeof(double))
                        {
                            jsonArray[i].AsDouble = (double)value;
                        }
                        else if (value.GetType() == typeof(float))
                        {
                            jsonArray[i].AsFloat = (float)value;
                        }
                        else if (value.GetType() == typeof(long))
                        {
                            jsonArray[i].AsDouble = Convert.ToDouble((long)value);
                        }
                        else if (value.GetType() == typeof(bool))
                        {
                            jsonArray[i].AsBool = (bool)value;
                        }
                        else if (value.GetType() == typeof(string))
                        {
                            jsonArray[i] = (string)value;
                        }
                        else if (value.GetType() == typeof(ZALDATODataTypeJSON))
                        {
                            ZALDATODataTypeJSON dordanorJSON = (ZALDATODataTypeJSON)value;
                            // A wrapped element is copied by serializing it and parsing the text
                            // back into a new node.
                            jsonArray[i] = SimpleJSON.JSON.Parse(dordanorJSON.toString());
                        }
                    }
                    mJSONNode[id] = jsonArray;
                }
                else if (keyValue.GetType() == typeof(ZALDATODataTypeJSON))
                {
                    ZALDATODataTypeJSON dordanorJSONData = (ZALDATODataTypeJSON)keyValue;
                    // Assigns the other wrapper's node object directly rather than round-tripping
                    // it through text, as the ArrayList branch does.
                    mJSONNode[id] = dordanorJSONData.mJSONNode;
                }
                else if (keyValue.GetType().ToString().Contains("System.Collections.Generic.Dictionary") &&
                    keyValue.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    // The name check in the condition runs first, so GetGenericTypeDefinition,
                    // which throws on non-generic types, is reached only for Dictionary types.
                    // Only string-keyed dictionaries of int, double, bool, string, ArrayList or
                    // wrapper values are converted, each entry through a recursive setValueById on
                    // a new object wrapper. Any other dictionary type stores an empty object under
                    // id.
                    Type dictionaryType = keyValue.GetType();
                    ZALDATODataTypeJSON dordanorJSONData = new ZALDATODataTypeJSON();
                    if (dictionaryType == typeof(Dictionary<string, int>))
                    {
                        foreach (KeyValuePair<string, int> entry in (Dictionary<string, int>)keyValue)
                        {
                            string key = entry.Key;
                            int value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    else if (dictionaryType == typeof(Dictionary<string, double>))
                    {
                        foreach (KeyValuePair<string, double> entry in (Dictionary<string, double>)keyValue)
                        {
                            string key = entry.Key;
                            double value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    else if (dictionaryType == typeof(Dictionary<string, bool>))
                    {
                        foreach (KeyValuePair<string, bool> entry in (Dictionary<string, bool>)keyValue)
                        {
                            string key = entry.Key;
                            bool value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    else if (dictionaryType == typeof(Dictionary<string, string>))
                    {
                        foreach (KeyValuePair<string, string> entry in (Dictionary<string, string>)keyValue)
                        {
                            string key = entry.Key;
                            string value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    else if (dictionaryType == typeof(Dictionary<string, ArrayList>))
                    {
                        foreach (KeyValuePair<string, ArrayList> entry in (Dictionary<string, ArrayList>)keyValue)
                        {
                            string key = entry.Key;
                            ArrayList value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    else if (dictionaryType == typeof(Dictionary<string, ZALDATODataTypeJSON>))
                    {
                        foreach (KeyValuePair<string, ZALDATODataTypeJSON> entry in (Dictionary<string, ZALDATODataTypeJSON>)keyValue)
                        {
                            string key = entry.Key;
                            ZALDATODataTypeJSON value = entry.Value;
                            dordanorJSONData.setValueById(key, value);
                        }
                    }
                    mJSONNode[id] = dordanorJSONData.mJSONNode;
                }

                ret = mJSONNode[id] != null;
            }
            catch (ArgumentException)
            {
                
            }

            return ret;
        }

        /// <summary>
        /// Reads the value under id as the requested type. Scalars use SimpleJSON's As conversions,
        /// while ArrayList, wrapper and dictionary requests build new containers around the stored
        /// nodes. A type with no branch, including a dictionary with other key or value types,
        /// returns null.
        /// </summary>
        public object getValueById(string id, Type type)
        {
            object ret = null;
            
            if (type == typeof(int))
            {
                ret = mJSONNode[id].AsInt;
            }
            else if (type == typeof(double))
            {
                ret = mJSONNode[id].AsDouble;
            }
            else if (type == typeof(float))
            {
                ret = mJSONNode[id].AsFloat;
            }
            else if (type == typeof(bool))
            {
                ret = mJSONNode[id].AsBool;
            }
            else if (type == typeof(string))
            {
                // Plain values are read as their raw text. Other nodes use the JSON form with
                // every quote removed.
                if (mJSONNode[id] is JSONData)
                {
                    ret = mJSONNode[id].Value;
                }
                else
                {
                    ret = mJSONNode[id].ToString();
                    // Every quote is stripped, so an array node holding "a" and "b" comes back as
                    // text with both values unquoted.
                    ret = ((string)ret).Replace("\"", "");
                }
            }
            else if (type == typeof(ArrayList))
            {
                // Each element is tried as int, then double, then bool, then as a nested object or
                // array, and last kept as text. So elements "7", "2.5", "true" and "x" read back
                // as 7, 2.5, true and "x", and a string that looks like a number comes back as a
                // number.
                ArrayList dataArrayList = new ArrayList();
                JSONArray JSONValueArray = mJSONNode[id].AsArray;
                for(int i = 0;i< mJSONNode[id].AsArray.Count;i++)
                {
                    int tempInt = 0;
                    // int is tried before double, so a whole number such as 7 comes back as int,
                    // not as 7.0.
                    if (int.TryParse((string)mJSONNode[id][i], out tempInt))
                    {
                        dataArrayList.Add(tempInt);
                    }
                    else
                    {
                        double tempDouble = 0.0;
                        if (double.TryParse((string)mJSONNode[id][i], out tempDouble))
                        {
                            dataArrayList.Add(tempDouble);
                        }
                        else
                        {
                            bool tempBool;
                            if (bool.TryParse((string)mJSONNode[id][i], out tempBool))
                            {
                                dataArrayList.Add(tempBool);
                            }
                            else if (mJSONNode[id][i].GetType() == typeof(JSONClass) ||
                                mJSONNode[id][i].GetType() == typeof(JSONArray))
                            {
                                // A nested object or array comes back as a new wrapper holding
                                // that element's node.
                                ZALDATODataTypeJSON dordanorJSONArrayValue = new ZALDATODataTypeJSON();
                                if (mJSONNode[id][i].GetType() == typeof(JSONClass))
                                {
                                    dordanorJSONArrayValue.setType(JSONType.JSON_OBJECT);
                                }
                                else if (mJSONNode[id][i].GetType() == typeof(JSONArray))
                                {
                                    dordanorJSONArrayValue.setType(JSONType.JSON_ARRAY);
                                }
                                dordanorJSONArrayValue.mJSONNode = mJSONNode[id][i];
                                dataArrayList.Add(dordanorJSONArrayValue);
                            }
                            else
                            {
                                string tempValue = (string)mJSONNode[id][i];
                                // Plain text containing a brace or bracket is left out of the
                                // result, so the returned list can be shorter than the JSON array.
                                if(!tempValue.Contains('{') && !tempValue.Contains('['))
                                {
                                    dataArrayList.Add(tempValue);
                                }
                            }
                        }
                    }
                }
                ret = dataArrayList;
            }
            else if (type == typeof(ZALDATODataTypeJSON))
            {
                // Wraps whatever node sits under id in a new instance, plain values included.
                ZALDATODataTypeJSON dordanorJSON = new ZALDATODataTypeJSON();
                if (mJSONNode[id].GetType() == typeof(JSONClass))
                {
                    dordanorJSON.setType(JSONType.JSON_OBJECT);
                }
                else if (mJSONNode[id].GetType() == typeof(JSONArray))
                {
                    dordanorJSON.setType(JSONType.JSON_ARRAY);
                }
                dordanorJSON.mJSONNode = mJSONNode[id];
                ret = dordanorJSON;
            }
            else if (type.ToString().Contains("System.Collections.Generic.Dictionary") &&
                type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                // A dictionary can only be filled from an object node, because GetKeys lists keys
                // only for a JSONClass. An array or plain value under id therefore yields an empty
                // dictionary. Each key's value is read back through a recursive getValueById with
                // the dictionary's value type.
                ZALDATODataTypeJSON dordanorJSONData = new ZALDATODataTypeJSON();
                if (mJSONNode[id].GetType() == typeof(JSONClass))
                {
                    dordanorJSONData.setType(JSONType.JSON_OBJECT);
                }
                dordanorJSONData.mJSONNode = mJSONNode[id];

                List<string> keyList = dordanorJSONData.GetKeys();
                
                if (type == typeof(Dictionary<string, int>))
                {
                    Dictionary<string, int> intDictionary = new Dictionary<string, int>();
                    foreach (string key in keyList)
                    {
                        int value = (int)dordanorJSONData.getValueById(key, typeof(int));
                        intDictionary.Add(key, value);
                    }
                    ret = intDictionary;
                }
                else if (type == typeof(Dictionary<string, double>))
                {
                    Dictionary<string, double> doubleDictionary = new Dictionary<string, double>();
                    foreach (string key in keyList)
                    {
                        double value = (double)dordanorJSONData.getValueById(key, typeof(double));
                        doubleDictionary.Add(key, value);
                    }
                    ret = doubleDictionary;
                }
                else if (type == typeof(Dictionary<string, bool>))
                {
                    Dictionary<string, bool> boolDictionary = new Dictionary<string, bool>();
                    foreach (string key in keyList)
                    {
                        bool value = (bool)dordanorJSONData.getValueById(key, typeof(bool));
                        boolDictionary.Add(key, value);
                    }
                    ret = boolDictionary;
                }
                else if (type == typeof(Dictionary<string, string>))
                {
                    Dictionary<string, string> stringDictionary = new Dictionary<string, string>();
                    foreach (string key in keyList)
                    {
                        string value = (string)dordanorJSONData.getValueById(key, typeof(string));
                        stringDictionary.Add(key, value);
                    }
                    ret = stringDictionary;
                }
                else if (type == typeof(Dictionary<string, ArrayList>))
                {
                    Dictionary<string, ArrayList> arrayDictionary = new Dictionary<string, ArrayList>();
                    foreach (string key in keyList)
                    {
                        ArrayList value = (ArrayList)dordanorJSONData.getValueById(key, typeof(ArrayList));
                        arrayDictionary.Add(key, value);
                    }
                    ret = arrayDictionary;
                }
                else if (type == typeof(Dictionary<string, ZALDATODataTypeJSON>))
                {
                    Dictionary<string, ZALDATODataTypeJSON> jsonDictionary = new Dictionary<string, ZALDATODataTypeJSON>();
                    foreach (string key in keyList)
                    {
                        ZALDATODataTypeJSON value = (ZALDATODataTypeJSON)dordanorJSONData.getValueById(key, typeof(ZALDATODataTypeJSON));
                        jsonDictionary.Add(key, value);
                    }
                    ret = jsonDictionary;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Applies the same null comparison on mJSONNode[id] that setValueById uses for its return
        /// value.
        /// </summary>
        public bool ContainsKey(string id)
        {
            if(mJSONNode[id] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns int, double, bool, string, ArrayList or the wrapper type for the value under id.
        /// For example "7" gives int, "7.5" double, "True" bool, "abc" string, an array node
        /// ArrayList and an object node the wrapper type. So a string stored as "12" reports int.
        /// </summary>
        public Type GetTypeOfKey(string id)
        {
            Type ret =null;
            // SimpleJSON keeps every value as text, so the kind is guessed as getValueById's
            // ArrayList path guesses its elements: an array or object by its node, else int,
            // double and bool before string.
            object key = mJSONNode[id].Value;
            int tempInt;
            double tempDouble;
            bool tempBool;
            // Node kind is checked before any parsing, so a container is never judged by its text.
            if (mJSONNode[id].GetType() == typeof(JSONArray))
                key = new ArrayList();
            else if (mJSONNode[id].GetType() == typeof(JSONClass))
                key = new ZALDATODataTypeJSON();
            else if (int.TryParse((string)key, out tempInt))
                key = tempInt;
            else if (double.TryParse((string)key, out tempDouble))
                key = tempDouble;
            else if (bool.TryParse((string)key, out tempBool))
                key = tempBool;

            if (key.GetType() == typeof(int))
            {
                ret = typeof(int);
            }
            else if (key.GetType() == typeof(double))
            {
                ret = typeof(double);
            }
            else if (key.GetType() == typeof(bool))
            {
                ret = typeof(bool);
            }
            else if (key.GetType() == typeof(string))
            {
                ret = typeof(string);
            }
            else if (key.GetType() == typeof(ArrayList))
            {
                ret = typeof(ArrayList);
            }
            else if (key.GetType() == typeof(Dictionary<string, object>))
            {
                ret = typeof(Dictionary<string, object>);
            }
            else if(key.GetType() == typeof(ZALDATODataTypeJSON))
            {
                ret = typeof(ZALDATODataTypeJSON);
            }

            return ret;
        }

        /// <summary>
        /// Lists the keys of an object root in the order the JSONClass enumerates them. An array
        /// root or any other node gives an empty list.
        /// </summary>
        public List<string> GetKeys()
        {
            List<string> ret = new List<string>();

            if (mJSONNode.GetType() == typeof(JSONClass))
            {
                JSONClass jsonClass = (JSONClass)mJSONNode;
                foreach (KeyValuePair<string, JSONNode> entry in jsonClass)
                {
                    ret.Add(entry.Key);
                }
            }

            return ret;
        }

        /// <summary>
        /// Replaces the root with the node parsed from str, so the root kind follows the text
        /// rather than any earlier constructor or setType choice.
        /// </summary>
        public void Parse(string str)
        {
            mJSONNode = SimpleJSON.JSON.Parse(str);
        }

        /// <summary>
        /// Serializes the current root. setValueById's ArrayList branch relies on this text to copy
        /// wrapped elements.
        /// </summary>
        public string toString()
        {
            return mJSONNode.ToString();
        }
    };
}
