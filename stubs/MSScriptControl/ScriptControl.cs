// Stand-in for the Windows Script Control (COM ProgID MSScriptControl.ScriptControl), which Mono cannot create:
// the members ePinyin calls, handing the script on to the Jint interpreter.
namespace MSScriptControl
{
    public class ScriptControl
    {
        private Jint.Engine engine = new Jint.Engine();

        public string Language { get; set; }

        public bool UseSafeSubset { get; set; }

        public void AddCode(string code)
        {
            engine.Execute(code);
        }

        public object Eval(string expression)
        {
            return engine.Evaluate(expression).ToObject();
        }
    }
}
