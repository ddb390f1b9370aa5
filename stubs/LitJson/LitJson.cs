// Stand-in for LitJson, which NuGet does not serve here: the members the help center calls,
// handing the parsing on to the framework's JavaScriptSerializer.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LitJson
{
    public class JsonData : IEnumerable
    {
        private object value;

        public JsonData(object value)
        {
            this.value = value;
        }

        public ICollection<string> Keys
        {
            get
            {
                IDictionary<string, object> members = value as IDictionary<string, object>;
                // Keys on a value that is not an object gives an empty list in this stub, unlike
                // LitJson, which throws InvalidOperationException.
                return members == null ? new string[0] : members.Keys;
            }
        }

        public JsonData this[string name]
        {
            get { return new JsonData(((IDictionary<string, object>)value)[name]); }
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)value).Cast<object>().Select(item => new JsonData(item)).GetEnumerator();
        }

        public override string ToString()
        {
            return System.Convert.ToString(value);
        }
    }

    public class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return new JsonData(new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(json));
        }
    }
}
