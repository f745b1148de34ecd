/*
 * Pairs a generated handler's method name with its declaration text.
 */
namespace Calrerix.Studio.Core.Code
{
    public class HandlerCodeResult
    {
        
        public readonly string Name;

        public readonly string Code;

        public HandlerCodeResult(string name, string code)
        {
            Name = name;
            Code = code;
        }
    }
}
