using System;
using System.Collections.Generic;

public struct ObjProp {
    public IReflection obj;
    public string prop;
    public ObjProp(IReflection _obj, string _prop) {
        obj = _obj;
        prop = _prop;
    }
}

public class Serialization {
    // status
    private static readonly int IDLE = 0;
    private static readonly int SERIALIZING = 1;
    private static readonly int DESERIALIZING = 2;

    // status
    private static readonly int OK = 0;
    private static readonly int EOO = 1;
    private static readonly int EOF = 2;
    private static readonly int ERR = 3;

    // tags
    private static readonly char TAG_OBJECT_BEGIN = '@';
    private static readonly char TAG_PROPERTY = '#';
    private static readonly char TAG_VALUE = '$';
    private static readonly char TAG_OBJECT_END = '%';
    private static readonly char TAG_COMMENT = '^';
    private static readonly char[] sTags = { TAG_OBJECT_BEGIN, TAG_PROPERTY, TAG_VALUE, TAG_OBJECT_END, TAG_COMMENT };

    // file
    private static int sFileHandle = -1;
    private static int sStatus = IDLE;

    // deserialize
    private static Dictionary<ObjProp, string> sAfterLoadReferences = new Dictionary<ObjProp, string>();

    //
    // SerializeAll
    //
    // serialize all objects in the vector
    // path -> file to serialize into
    // objects -> objects to serialize
    // true on success
    internal static bool SerializeAll(string path, IReflection[] objects) {
        if (!Start(path, true))
            return false;
        foreach (IReflection obj in objects)
            Serialize(obj);
        Stop();
        return true;
    }

    //
    // DeserializeAll #1
    //
    // deserialize all contained objects in the file
    // path -> file to deserialize from
    // newObjects -> pointer to vector in which to deserialize objects
    // true on success
    internal static bool DeserializeAll(string path, out IReflection[] newObjects) {
        List<IReflection> objects = new List<IReflection>();
        bool deserializeResult = false;
        if (Start(path, false)) {
            IReflection newObject;
            deserializeResult = Deserialize(out newObject);
            while (deserializeResult && newObject != null) {
                objects.Add(newObject);
                deserializeResult = Deserialize(out newObject);
            }
            Stop();
        }
        newObjects = objects.ToArray();
        return deserializeResult;
    }

    //
    // DeserializeAll #2
    //
    // deserialize all contained objects in the file
    // path -> file to deserialize from
    // cbk -> callback for manual deserialization
    // true on success
    internal static bool DeserializeAll(string path, DeserializationCallback cbk) {
        if (!Start(path, false))
            return false;
        string type = null, name = null, id = null;
        do {
            type = name = id = null;
            int status = GetNextObject(out type, out name, out id);
            if (status == Serialization.EOF) {
                Stop();
                return true;
            }
            if (status != Serialization.OK) {
                Stop();
                return false;
            }
        } while (Deserialize(cbk(type, id)));
        Stop();
        return false;
    }

    //
    // ClearReferenceStore
    //
    // clear after load reference store
    internal static void ClearReferenceStore() {
        sAfterLoadReferences.Clear();
    }

    //
    // ResolveReferences
    //
    // resolve pending references in case all objects have already been created
    internal static void ResolveReferences() {
        foreach (var kv in sAfterLoadReferences) {
            Reflection.SetPropertyStringValue(kv.Key.obj, kv.Key.prop, kv.Value);
        }
        sAfterLoadReferences.Clear();
    }

    //
    // Start
    //
    // opens serialization/deserialization stream
    // path -> where to serialize / deserialize from
    // serialize -> true if serializing
    // true on success
    private static bool Start(string path, bool serialize) {
        if (sFileHandle != -1)
            return false;
        int fileHandle = serialize ? FileIO.Get.OpenFileW(path, true, false, false) : FileIO.Get.OpenFileR(path, true, false);
        if (fileHandle == -1)
            return false;
        sFileHandle = fileHandle;
        sStatus = serialize ? SERIALIZING : DESERIALIZING;
        return true;
    }

    //
    // Stop
    //
    // closes serialization/deserialization stream
    private static void Stop() {
        FileIO.Get.CloseFile(sFileHandle);
        sFileHandle = -1;
        sStatus = IDLE;
    }

    //
    //  Serialize
    //
    //  serializes the object
    //  true on success
    private static bool Serialize(IReflection obj) {
        if (sFileHandle == -1 || sStatus != SERIALIZING)
            return false;
        FileIO.Get.WriteLine(sFileHandle, "");
        FileIO.Get.WriteLine(sFileHandle, TAG_OBJECT_BEGIN + Reflection.GetTypeName(obj));
        FileIO.Get.WriteLine(sFileHandle, TAG_OBJECT_BEGIN + Reflection.GetPropertyStringValue(obj, "Name"));
        FileIO.Get.WriteLine(sFileHandle, TAG_OBJECT_BEGIN + Reflection.GetPropertyStringValue(obj, "Id"));
        List<PropStringVal> properties = Reflection.GetPropStringVals(obj, null, PropertyFilter.SerializeFilter);
        properties.Sort((PropStringVal psv1, PropStringVal psv2) => { return psv1.prop.CompareTo(psv2.prop); });
        foreach (PropStringVal property in properties) {
            if ("Id".Equals(property.prop) || "Name".Equals(property.prop))
                continue;
            FileIO.Get.WriteLine(sFileHandle, TAG_PROPERTY + property.prop);
            FileIO.Get.WriteLine(sFileHandle, TAG_VALUE + property.stringVal);
        }
        FileIO.Get.WriteLine(sFileHandle, TAG_OBJECT_END.ToString());
        return true;
    }

    //
    // Deserialize specific object
    //
    // deserializes newObject
    // newObject -> where to deserialize objects in the file
    // true on success, newObject is null on EOF
    private static bool Deserialize(out IReflection newObject) {
        newObject = null;
        if (sFileHandle == -1 || sStatus != DESERIALIZING)
            return false;
        string type = null, name = null, id = null;
        while (newObject == null) {
            int status = GetNextObject(out type, out name, out id);
            if (status == Serialization.EOF) { // EOF, success
                return true;
            }
            if (status != Serialization.OK) { // error, fail
                return false;
            }
            // create new object and set name & id
            newObject = Reflection.CreateObject(type);
            Reflection.SetPropertyStringValue(newObject, "Name", name);
            Reflection.SetPropertyStringValue(newObject, "Id", id);
            // start deserializing
            if (!Deserialize(newObject))
                return false;
        }
        return true;
    }

    //
    // Deserialize current object
    //
    // deserializes toObject
    // toObject -> in which object to deserialize properties
    // true on success
    private static bool Deserialize(IReflection toObject) {
        string propName = null, propVal = null;
        while (true) {
            int status = GetNextProperty(out propName);
            if (status == Serialization.EOO) { // EOO, success
                return true;
            }
            if (status != Serialization.OK) {
                return false;
            }
            status = GetNextValue(out propVal);
            if (status != Serialization.OK) {
                return false;
            }
            Reflection.SetPropertyStringValue(toObject, propName, propVal);
            if (Reflection.IsRefProp(toObject, propName)) {
                if (!"-1".Equals(propVal)) {
                    if ("-1".Equals(Reflection.GetPropertyStringValue(toObject, propName))) {
                        ObjProp objProp = new ObjProp(toObject, propName);
                        sAfterLoadReferences.Add(objProp, propVal);
                    }
                }
            }
        }
    }

    //
    // IsTag
    //
    // check if char is tag
    private static bool IsTag(char c) {
        foreach (char ch in sTags) {
            if (c == ch)
                return true;
        }
        return false;
    }

    //
    // GetNextTag
    //
    // read line and check if line has a tag at the beginning
    // tags are uni-char tags, so we can check that way
    // tagStr -> outValue
    // OK for success, ERR for error, EOF if EOF reached
    private static int GetNextTag(out string tagStr) {
        string line;
        // line is empty or is comment, skip line
        do {
            line = FileIO.Get.ReadLine(sFileHandle);
            // EOF reached
            if (line == null) {
                tagStr = null;
                return Serialization.EOF;
            }
            line = line.Trim();
        } while (line.Length == 0 || line[0] == TAG_COMMENT);
        // invalid tag
        if (!IsTag(line[0])) {
            tagStr = null;
            return Serialization.ERR;
        }
        tagStr = line;
        return Serialization.OK;
    }

    //
    // GetNextObject
    //
    // gets next serialized object information: class name, obj name, and object id
    // strings are passed without tags
    // type -> class name
    // name -> object name
    // id -> object id
    // OK for success, ERR for error, EOF if EOF reached
    private static int GetNextObject(out string type, out string name, out string id) {
        type = null;
        name = null;
        id = null;
        int status = GetNextTag(out type);
        if (status != Serialization.OK) {
            return status;
        }
        status = GetNextTag(out name);
        if (status != Serialization.OK) {
            return Serialization.ERR;
        }
        status = GetNextTag(out id);
        if (status != Serialization.OK) {
            return Serialization.ERR;
        }
        if (type[0] != TAG_OBJECT_BEGIN || name[0] != TAG_OBJECT_BEGIN || id[0] != TAG_OBJECT_BEGIN) {
            return Serialization.ERR;
        }

        // trim strings
        type = type.Substring(1);
        name = name.Substring(1);
        id = id.Substring(1);
        return Serialization.OK;
    }

    //
    // GetNextProperty
    //
    // gets next property of the serialized object
    // property -> outValue
    // OK for success, ERR for error, EOO if EOO reached
    private static int GetNextProperty(out string property) {
        if (GetNextTag(out property) != Serialization.OK) {
            return Serialization.ERR;
        }
        if (property[0] == TAG_PROPERTY) { // trim tag
            property = property.Substring(1);
            return Serialization.OK;
        }
        if (property[0] == TAG_OBJECT_END)
            return Serialization.EOO; // end of object
        else
            return Serialization.ERR; // error
    }

    //
    // GetNextValue
    //
    // gets next value of the serialized object
    // value -> outValue
    // OK for success, ERR for error
    private static int GetNextValue(out string value) {
        if (GetNextTag(out value) != Serialization.OK) {
            return Serialization.ERR;
        }
        if (value[0] != TAG_VALUE)
            return Serialization.ERR;
        // trim tag
        value = value.Substring(1);
        return Serialization.OK;
    }
} // ~ class Serialization
