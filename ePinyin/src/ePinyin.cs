/*
 * Evaluates text through a JScript script control created by COM reflection. The first read of
 * mscType creates the control, loads the script resource into it, and caches the type and
 * instance. Each public method builds a call expression around the escaped text and returns the
 * Eval result as a string. The receiver mscType is evaluated before the mscObj argument, and that
 * first read is what fills mscObj.
 */
using System;

namespace WELTETIA.ePinyin
{
    public class ePinyin
    {
        private static object _mscobj;
        private static Type _msctype;
        private static object mscObj
        {
            set
            {
                _mscobj = value;
            }
            get
            {
                return _mscobj;
            }
        }
        private static Type mscType
        {
            get
            {
                if (_msctype == null)
                {
                    string script = Properties.Resources.PinyinFile;
                    // Tries the type by name first and falls back to the COM ProgID when that name
                    // does not resolve.
                    _msctype = Type.GetType("MSScriptControl.ScriptControl, MSScriptControl") ?? Type.GetTypeFromProgID("MSScriptControl.ScriptControl");
                    mscObj = Activator.CreateInstance(_msctype);
                    _msctype.InvokeMember("Language", System.Reflection.BindingFlags.SetProperty, null, mscObj, new object[] { "JScript" });
                    _msctype.InvokeMember("UseSafeSubset", System.Reflection.BindingFlags.SetProperty, null, mscObj, new object[] { true });
                    _msctype.InvokeMember("AddCode", System.Reflection.BindingFlags.InvokeMethod, null, mscObj, new object[] { script });
                }

                return _msctype;
            }
        }
        /// <summary>
        /// 转义为脚本字符串字面量内容
        /// </summary>
        private static string escapeScript(string text)
        {
            if (text == null)
                return text;
            // Backslashes are doubled first, so backslashes added by later replacements are not
            // doubled again; for example, a'b becomes a\'b. A null body still becomes '' in the
            // callers, because concatenating null adds nothing.
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }
        /// <summary>
        /// 返回拼音首字母
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string getFirstLetter(string body)
        {
            return mscType.InvokeMember("Eval", System.Reflection.BindingFlags.InvokeMethod, null, mscObj, new object[] { "getFirstLetter('" + escapeScript(body) + "',true)" }).ToString();
        }
        /// <summary>
        /// 将文本转换为汉语拼音
        /// </summary>
        /// <param name="body">体文本</param>
        /// <param name="phonetics">带声调</param>
        /// <returns>返回拼音</returns>
        public static string getPinYin(string body, bool phonetics = false)
        {
            // The bool becomes the JScript literal true or false; for example, getPinYin("x",
            // true) evaluates getPinyin('x', ' ',true,true).
            return mscType.InvokeMember("Eval", System.Reflection.BindingFlags.InvokeMethod, null, mscObj, new object[] { "getPinyin('" + escapeScript(body) + "', ' '," + phonetics.ToString().ToLower() + ",true)" }).ToString();
        }
    }
}
