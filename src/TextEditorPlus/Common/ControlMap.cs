/*
 * Holds a list of ControlSpec entries and reads or writes it as indented JSON through
 * Newtonsoft.Json. Load remembers the file it was given, so that Save writes back to the same
 * place. The path is kept in a private field and is not part of the JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace TextEditorPlus.Common
{
    [Serializable]
    public sealed class ControlMap
    {
        public List<ControlSpec> ControlSpecs { get; set; } = new List<ControlSpec>();

        private string _fn = string.Empty;

        public ControlMap()
        {
        }

        public void Save()
        {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(_fn, json);
        }

        public static ControlMap Load(string file)
        {
            ControlMap controlMap;
            // A missing file gives an empty map instead of an error.
            if(File.Exists(file))
                controlMap = JsonConvert.DeserializeObject<ControlMap>(File.ReadAllText(file));
            else
                controlMap = new ControlMap();
            // A file whose JSON is just null deserializes to null, and that null is returned
            // without a path being set.
            if (controlMap != null) controlMap._fn = file;
            return controlMap;
        }

        public static ControlMap FromJson(string json)
        {
            // A map made here has an empty path, because only Load sets it.
            return JsonConvert.DeserializeObject<ControlMap>(json);
        }
    }
}
