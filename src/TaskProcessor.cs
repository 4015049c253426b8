using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace SoldaRix
{
    /// <summary>
    /// Work that needs Revit's API context, queued by the modeless dialogs and run on Revit's
    /// Idling event.
    /// </summary>
    public class TaskProcessor
    {
        private Queue<Action<UIApplication>> mTasks = new Queue<Action<UIApplication>>();

        public void Add(Action<UIApplication> task)
        {
            mTasks.Enqueue(task);
        }

        public void Process(UIApplication application)
        {
            while (mTasks.Count > 0)
            {
                mTasks.Dequeue()(application);
            }
        }
    }
}
