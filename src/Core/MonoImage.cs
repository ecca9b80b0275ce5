/*
 * Names and builds single-colour copies of images. GetMonoImageFilePath places the copy in a
 * MonoImage2 folder beside the image's parent folder. CreateMonoImage converts a millimetre
 * rectangle into pixels with the source's own resolution, then passes it to CharacterRecognition
 * to get the mono array and write the output file.
 */
using System.Windows;
using System.IO;

namespace Core
{
    public class MonoImage
    {
        public const string DIRECTORY_PATH = "MonoImage2";

        public static string GetMonoImageFilePath( string imageFilePath, long groupID )
        {
            // Example: data\img\a.png with group 5 gives data\MonoImage2\a__5.jpg; the group ID
            // keeps several copies of one image apart.
            return Path.Combine( Path.Combine( Path.GetDirectoryName( Path.GetDirectoryName( imageFilePath ) ), DIRECTORY_PATH ), Path.GetFileNameWithoutExtension( imageFilePath ) + "__" + groupID.ToString() + ".jpg" );
        }

        public static void CreateMonoImage( string orginalImageFilePath, string monoImageFilePath, Rect rect_mm )
        {
            string imageDirecotyPath = Path.GetDirectoryName( orginalImageFilePath );
            string monoImageFolderPath = Path.Combine( Path.GetDirectoryName( imageDirecotyPath ), DIRECTORY_PATH );
            // The folder is derived from the original's path as in GetMonoImageFilePath, not from
            // monoImageFilePath, and is created when missing.
            if( !Directory.Exists( monoImageFolderPath ) ) { Directory.CreateDirectory( monoImageFolderPath ); }

            //単色化対象のRectを作成しておく
            int wpx, hpx;
            float horizontalResolution, verticalResolution;
            ImageControler.GetImageProperty( orginalImageFilePath, out wpx, out hpx, out horizontalResolution, out verticalResolution );

            // X and width use the horizontal resolution, Y and height the vertical one, and each
            // result is cast to int.
            int originalRectX = (int)ImageControler.ConvertMillimeterToPixel( rect_mm.X, horizontalResolution );
            int originalRectY = (int)ImageControler.ConvertMillimeterToPixel( rect_mm.Y, verticalResolution );
            int originalRectW = (int)ImageControler.ConvertMillimeterToPixel( rect_mm.Width, horizontalResolution );
            int originalRectH = (int)ImageControler.ConvertMillimeterToPixel( rect_mm.Height, verticalResolution );

            byte[] monoArr = CharacterRecognition.GetMonoArray( orginalImageFilePath, originalRectX, originalRectY, originalRectW, originalRectH );

            //単色化
            CharacterRecognition.CreateMonoImage( orginalImageFilePath, monoImageFilePath, monoArr, originalRectW, originalRectH );
        }
    }
}
