// AlignmentViewer: a plain stand-in for the optical bench's camera program, which the
// Mfg-Interactive Optics A1 test (and the Find Optical Axis wizard's "Run Alignment Tool") starts
// from <common application data>\Agilent\MicroArrayScanner\Alignment\AlignmentViewer.exe, with no
// arguments and without waiting for it. Not the camera program: there is no camera, so it writes
// the three spot images that A1 clears and A2 moves into its report as blank placeholders, then
// Output.txt in the form A2 reads (result lines, a '#' line, one image path a line), and exits.
// Its result lines say that nothing was measured. It writes into its own folder (the Alignment
// folder it is installed in) and nothing to its standard output, which A1 redirects and never reads.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace AlignmentViewer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string[] images = { "LaserSpotImage.jpg", "PMTSpotImage.jpg", "CompositeSpotImage.jpg" };
            using (StreamWriter output = new StreamWriter(Path.Combine(dir, "Output.tmp")))
            {
                foreach (string image in images)
                {
                    using (Bitmap blank = new Bitmap(640, 480))
                    {
                        using (Graphics g = Graphics.FromImage(blank))
                            g.Clear(Color.Black);
                        blank.Save(Path.Combine(dir, image), ImageFormat.Jpeg);
                    }
                    output.WriteLine("{0}: not measured (stand-in without camera, blank image)", Path.GetFileNameWithoutExtension(image));
                }
                output.WriteLine("#");
                foreach (string image in images)
                    output.WriteLine(Path.Combine(dir, image));
            }
            // Output.txt appears whole, after the images, so that A2 never reads it half written
            File.Move(Path.Combine(dir, "Output.tmp"), Path.Combine(dir, "Output.txt"));
            return 0;
        }
    }
}
