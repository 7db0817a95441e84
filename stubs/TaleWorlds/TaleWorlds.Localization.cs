// Stand-in of the game's TaleWorlds.Localization: a text without translations.
using System.Collections.Generic;

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value = "", Dictionary<string, object> attributes = null)
        {
            this._value = value;
        }

        // "{=id}" in front of a text is its localisation id, which is not shown.
        public override string ToString() => this._value.StartsWith("{=") && this._value.Contains('}') ? this._value.Substring(this._value.IndexOf('}') + 1) : this._value;
    }
}
