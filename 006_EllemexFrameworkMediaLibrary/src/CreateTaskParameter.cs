/*
 * Holds a starting key, an upper key that stays settable after construction, and the task
 * scheduler to use with them.
 */
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.MediaLibrary
{
    class CreateTaskParameter
    {
        public CreateTaskParameter(long startKey, long maxKey, TaskScheduler scheduler)
        {
            StartKey = startKey;
            MaxKey = maxKey;
            Scheduler = scheduler;
        }

        public long StartKey { get; private set; }

        public long MaxKey { get; set; }
        
        public TaskScheduler Scheduler { get; private set; }
    }
}
