/*
 * Draws text badges and saves them as PNG files. A background template is chosen by target type
 * and badge position, cropped to fit the measured text, and the text is drawn on it in white. Each
 * result is cached in a temp folder under a name built from a prefix and the text. setImagesPath
 * must run first, since it sets the shared folder paths and the lookup tree that getStampImagePath
 * walks by reflection. Until then every lookup returns an empty string.
 */
using System;
using norsatra.testmaker.question.import.stamp;
using norsatra.testmaker.question.import.window_action;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


namespace norsatra.testmaker.question.import.utils
{
    public class GenerateImage
    {
        public static string currentDirectory = null;
        static string SavePath = null;
        /// <summary>
        /// Anonymous lookup tree, nested as target type name, then badge status name, then path and
        /// prefix; it is read only through reflection.
        /// </summary>
        static object StampImageBack = null;
        static int defaultFontSize = 9;
        /// <summary>
        /// Minimum badge width in pixels; text narrower than this is centered inside it.
        /// </summary>
        static int deflultImageWidth = 32;


        public static void setImagesPath(string path){
            currentDirectory = System.IO.Path.Combine(path, "vsto", "import", "template", "images");
            // Output goes to the user's temp folder, so generated badges outlast the call and are
            // reused by later ones.
            SavePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "testmaker_questions_import", "images");
            // The property names here must equal the enum names of TargetType and
            // BadgeActionStatus, because getStampImagePath looks them up with ToString.
            StampImageBack = new
                   {
                       QuestionStem = new
                       {
                           StartBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "stem_start_back.png"),
                               prefix = "stem_start_"
                           },
                           EndBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "stem_end_back.png"),
                               prefix = "stem_end_"
                           }
                       },
                       Answer = new
                       {
                           StartBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "answer_start_back.png"),
                               prefix = "answer_start_"
                           },
                           EndBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "answer_end_back.png"),
                               prefix = "answer_end_",
                           }
                       },
                       Explanations = new
                       {
                           StartBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "explanations_start_back.png"),
                               prefix = "explanations_start_"
                           },
                           EndBadge = new
                           {
                               path = System.IO.Path.Combine(currentDirectory, "explanations_end_back.png"),
                               prefix = "explanations_end_"
                           }
                       }
                   };
        }

        /// <summary>
        /// Returns the path of a badge PNG for the given target, position and text, or an empty
        /// string if the lookup or the drawing throws.
        /// </summary>
        public static string getStampImagePath(TargetType type, BadgeActionStatus status, string text)
        {
            string stampImagePath = "";
            try
            {
                // A TargetType value with no matching property makes GetProperty return null, so
                // the next call throws and the catch leaves the empty string.
                object bedgeType = StampImageBack.GetType().GetProperty(type.ToString()).GetValue(StampImageBack);
                object bedgeStatus = bedgeType.GetType().GetProperty(status.ToString()).GetValue(bedgeType);
                string path = (string)bedgeStatus.GetType().GetProperty("path").GetValue(bedgeStatus);
                string prefix = (string)bedgeStatus.GetType().GetProperty("prefix").GetValue(bedgeStatus);
                stampImagePath = GenerateStampImage(path, status, prefix, text);
            }
            catch (Exception _e)
            {

            }
            return stampImagePath;
        }

        static string GenerateStampImage(String stampImageBack, BadgeActionStatus status, string prefix, string text)
        {
            // The cache name is the prefix plus the raw text; for example, stem_start_ and 12 give
            // stem_start_12.png.
            string savePath = System.IO.Path.Combine(SavePath, prefix + text + ".png");


            if (!System.IO.Directory.Exists(SavePath))
            {
                System.IO.Directory.CreateDirectory(SavePath);
            }

            // An existing file is returned as is, so changed templates only take effect once the
            // files in the temp folder are removed.
            if (System.IO.File.Exists(savePath))
            {
                return savePath;
            }

            //Prepares to draw stampImageBack
            Image backImage = Bitmap.FromFile(stampImageBack);
            Bitmap image = new Bitmap(backImage, backImage.Width, backImage.Height);
            Font font = new Font("微软雅黑", defaultFontSize);
            // The pixel width of the text in this font sets both the crop width and the text
            // offset.
            int textWidth = TextRenderer.MeasureText(text, font).Width;

            int x = 0;
            int width = 0;
            int y = 0;
            int height = backImage.Height;
            RectangleF textRect = new RectangleF();

            switch (status)
            {
                // Start badges keep the right edge of the template; with a 100 pixel template and
                // text 40 wide, the crop starts at x 60 and is 40 wide.
                case BadgeActionStatus.StartBadge:
                    if (textWidth < deflultImageWidth)
                    {
                        x = backImage.Width - deflultImageWidth;
                        width = deflultImageWidth;
                    }
                    else
                    {
                        x = backImage.Width - textWidth;
                        width = textWidth;
                    }

                    // The division is done on ints: width 32 and textWidth
                    // 20 put the text at 6, and text at least 32 wide starts at 0.
                    textRect = new RectangleF((width - textWidth) / 2, 0, width, height);

                    break;
                // End badges keep the left edge of the template, with x staying 0.
                case BadgeActionStatus.EndBadge:

                    if (textWidth < deflultImageWidth)
                    {
                        width = deflultImageWidth;
                    }
                    else
                    {
                        width = textWidth;
                    }

                    // This is the same centering plus 4 pixels; width 32 and text 20 put the text
                    // at 10.
                    textRect = new RectangleF((width - textWidth) / 2 + 4, 0, width, height);
                    break;
            }
            Rectangle rect = new Rectangle(x, y, width, height);
            Bitmap wholeImage = image;
            // Clone yields a separate bitmap holding just the crop, so the full copy can be
            // disposed at once.
            image = image.Clone(rect, image.PixelFormat);
            wholeImage.Dispose();


            Graphics graphic = Graphics.FromImage(image);
            Brush fontColor = new SolidBrush(Color.White);// Set Font Color            

            graphic.DrawString(text, font, fontColor, textRect);
            image.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);

            // Disposal comes after Save, because the graphics, brush and font are in use until the
            // image is written.
            graphic.Dispose();
            fontColor.Dispose();
            font.Dispose();
            image.Dispose();
            backImage.Dispose();


            return savePath;
        }
    }
}
