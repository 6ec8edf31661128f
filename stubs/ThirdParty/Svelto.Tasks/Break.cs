// Stand-in for Svelto.Tasks' Break (a third-party task library): a task yields Break.It to end the
// task collection that runs it.
namespace Svelto.Tasks
{
    public sealed class Break
    {
        public static readonly Break It = new Break();

        private Break()
        {
        }
    }
}
