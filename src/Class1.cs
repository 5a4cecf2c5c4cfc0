/*
 * Declares an empty public class, which holds no state or behavior.
 */
namespace SolleVo.UiKit.Blazor;

public class Class1
{

}
