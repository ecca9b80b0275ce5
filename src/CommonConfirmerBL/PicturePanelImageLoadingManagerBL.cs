/*
 * Loads or disposes images for a range of picture panel items on background tasks, tracked in a
 * shared list. Each Start method launches one task that walks the index range, then a continuation
 * on the caller-supplied scheduler removes that task from the list, disposes it and logs the
 * elapsed time. WaitAll blocks on whichever tasks are still listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CommonConfirmerBL
{
    public class PicturePanelImageLoadingManagerBL
    {
        /// <summary>
        /// Holds tasks added by the Start methods until their continuations remove them.
        /// </summary>
        List<Task> taskList;
        Form parentForm;

        public PicturePanelImageLoadingManagerBL(Form parentForm)
        {
            taskList = new List<Task>();
            this.parentForm = parentForm;
        }

        public void StartLoadImage(IEnumerable<Definition.PicturePanelItemBase> picturePanelItems, int startIndex, int count,TaskScheduler taskScheduler )
        {
            var sw = new System.Diagnostics.Stopwatch();

            Task loadTask = Task.Factory.StartNew( () =>
            {
                sw.Start();
                // The range stops at the end of the sequence: with 12 items, startIndex 10 and
                // count 5, only items 10 and 11 load, though the log still reports 10～14.
                for (int index = startIndex; index < startIndex + count; index++)
                {
                    if (picturePanelItems.Count() <= index)
                    {
                        break;
                    }

                    picturePanelItems.ElementAt(index).LoadImage();
                }
                sw.Stop();
            });

            taskList.Add(loadTask);

            // Runs on the given scheduler, so the list removal and logging happen there rather
            // than on the worker.
            loadTask.ContinueWith(  (thisTask) =>
            {
                taskList.Remove(thisTask);
                thisTask.Dispose();
                Console.WriteLine("Load finished! {0}～{1} {2}",startIndex,startIndex+count-1, sw.Elapsed.ToString(@"mm\:ss\.fff"));
            },taskScheduler);
        }

        public void StartDisposeImage(IEnumerable<Definition.PicturePanelItemBase> picturePanelItems, int startIndex, int count, TaskScheduler taskScheduler)
        {
            var sw = new System.Diagnostics.Stopwatch();

            Task loadTask = Task.Factory.StartNew(() =>
            {
                sw.Start();
                for (int index = startIndex; index < startIndex + count; index++)
                {
                    if (picturePanelItems.Count() <= index)
                    {
                        break;
                    }

                    picturePanelItems.ElementAt(index).DisposeControl();
                }
                sw.Stop();
            });

            taskList.Add(loadTask);

            loadTask.ContinueWith((thisTask) =>
            {
                taskList.Remove(thisTask);
                thisTask.Dispose();
                Console.WriteLine("Dispose finished! {0}～{1} {2}", startIndex, startIndex + count - 1, sw.Elapsed.ToString(@"mm\:ss\.fff"));
            }, taskScheduler);
        }




        public void WaitAll()
        {
            // Waits on a snapshot of the list; the continuations themselves are not awaited.
            Task.WaitAll(taskList.ToArray());
        }

    }


}
