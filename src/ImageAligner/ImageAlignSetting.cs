/*
 * Holds the fixed thresholds used for alignment (scale, rotation angle, binarization and SSIM
 * downscaling), plus pixel sizes that grow with the reference image's resolution measured against
 * a base of 150.
 */
namespace ImageAligner
{
    class ImageAlignSetting
    {
        public double ScaleMaxThreshold { get; } = 1.05;
        public double ScaleMinThreshold { get; } = 0.95;
        public double SsimScale { get; } = 0.25;
        public double BinMaxThreshold { get; } = 255;
        public double BinMinThreshold { get; } = 200;
        public double AngleMaxThreshold { get; } = 5;
        public double AngleMinThreshold { get; } = 0.5;

        public ImageAlignSetting(float referenceImageHorizontalResolution, float referenceImageVerticalResolution)
        {
            // Example: at 300 horizontal and vertical resolution both magnifications are 2, so
            // CharSizeThreshold is 120*120*2*2 = 57600 and each edge band is 60 pixels wide.
            var horizontalMagnification = referenceImageHorizontalResolution / 150f;
            var verticalMagnification = referenceImageVerticalResolution / 150f;

            CharSizeThreshold = (int)(120 * 120 * horizontalMagnification * verticalMagnification);
            HorizontalEdgeHeight = (int)(30 * verticalMagnification);
            VerticalEdgeWidth = (int)(30 * horizontalMagnification);
        }

        public int CharSizeThreshold { get; private set; }
        public int VerticalEdgeWidth { get; private set; }
        public int HorizontalEdgeHeight { get; private set; }
    }
}
