/*
 * Describes one editor command binding: a menu location, an action name, an EditAction and up to
 * two key combinations. In JSON the keys travel as text through KeyText and SecondaryKeyText,
 * which KeyChordFormatter converts in both directions. The Keys values and the EditAction sit in
 * private fields behind get and set methods, which Json.NET does not serialize.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using TextEditorPlus.Actions;

namespace TextEditorPlus.Common
{
    [Serializable]
    public sealed class ControlSpec
    {
        /// <summary>
        /// Assigned at runtime through SetAction; only ActionName reaches the JSON.
        /// </summary>
        private EditAction _action;

        private Keys _keys;

        private Keys _keys2;

        public string Menu { get; set; } = string.Empty;

        public string SubMenu { get; set; } = string.Empty;

        public ControlSpec()
        {
        }

        public string ActionName { get; set; }

        public EditAction GetAction()
        {
            return _action;
        }

        public void SetAction(EditAction action)
        {
            _action = action;
        }

        public Keys GetKey()
        {
            return _keys;
        }

        public void SetKey(Keys keys)
        {
            _keys = keys;
        }

        public Keys GetSecondaryKey()
        {
            return _keys2;
        }

        public void SetSecondaryKey(Keys keys)
        {
            _keys2 = keys;
        }

        [JsonProperty("Key")]
        public string KeyText
        {
            get => KeyChordFormatter.FormatKeys(GetKey());
            // Deserializing a "Key" value runs this setter, which stores the parsed chord in the
            // private field.
            set => SetKey(KeyChordFormatter.ParseKeys(value));
        }

        [JsonProperty("Key2")]
        public string SecondaryKeyText
        {
            get => KeyChordFormatter.FormatKeys(GetSecondaryKey());
            set => SetSecondaryKey(KeyChordFormatter.ParseKeys(value));
        }

        public override string ToString()
        {
            // Uses the Keys enum's own text rather than KeyChordFormatter, so the output can
            // differ from the saved Key text.
            return $@"{GetKey()} => {ActionName}";
        }
    }
}
