// Stand-in for the SimpleJSON script: the scripts only import its namespace, so it holds one
// empty type for that namespace to exist.
namespace SimpleJSON
{
    public abstract class JSONNode
    {
    }
}
