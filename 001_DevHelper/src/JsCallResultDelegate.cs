/*
 * Callback type that receives a script call's result as a string.
 */
namespace DevHelper
{
    public delegate void JsCallResultDelegate(string data);
}
