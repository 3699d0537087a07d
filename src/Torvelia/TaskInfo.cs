/*
 * Data holder for whether a task is ongoing, an operator thumbnail path and task-type entries.
 */
using System.Collections.Generic;

namespace Torvelia
{
    public class TaskInfo
    {
        public bool IsOngoingTask { get; set; }

        public string OperatorThumbnailPath { get; set; }

        public List<TaskTypeList> TaskTypeList { get; set; }
    }
}
