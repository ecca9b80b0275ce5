/*
 * Lets a form load and release thumbnail images in batches through a
 * PicturePanelImageLoadingManagerBL bound to that form. Both start methods pass a scheduler taken
 * from the calling thread's synchronization context. They must therefore be called on the form's
 * UI thread, because TaskScheduler.FromCurrentSynchronizationContext throws
 * InvalidOperationException when there is no current context. WaitAll blocks until the image
 * changes are finished.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonConfirmerBL;
using Definition;

namespace CommonConfirmerIF
{
    public class PicturePanelImageLoadingManagerIF
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        private PicturePanelImageLoadingManagerBL picturePanelImageLoadingManagerBL;

        public PicturePanelImageLoadingManagerIF(Form parentForm)
        {
            // The parent form is handed to the loader when it is created and is used for every
            // later load and dispose call.
            this.picturePanelImageLoadingManagerBL = new PicturePanelImageLoadingManagerBL(parentForm);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="picturePanelItems"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        public void StartLoadImage(IEnumerable<PicturePanelItemBase> picturePanelItems, int startIndex, int count)
        {
            // Loads images for count items starting at startIndex. The scheduler is captured here
            // so that the loader can return work to the UI thread.
            this.picturePanelImageLoadingManagerBL.StartLoadImage(picturePanelItems, startIndex, count, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// キャプション変更時の処理
        /// </summary>
        public void StartDisposeImage(IEnumerable<PicturePanelItemBase> picturePanelItems, int startIndex, int count)
        {
            // Releases the images of the given range of items, using the same UI-thread scheduler
            // as loading.
            this.picturePanelImageLoadingManagerBL.StartDisposeImage(picturePanelItems, startIndex, count, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// 画像切替が全て終わるまで待機する
        /// </summary>
        public void WaitAll()
        {
            // Blocks the calling thread until the image switching is finished.
            this.picturePanelImageLoadingManagerBL.WaitAll();
        }
    }
}
