/*
 * Internal contract with one parameterless CallBack method, visible only inside its assembly.
 */
namespace DordaTec.Common.Tasks
{
    internal interface IDRTimerRequireService
    {
        void CallBack();
    }
}
