// Replacement for the ConvertPDF library (a Ghostscript wrapper) that Unity projects carry: written from
// this project's caller (MediaManager.ManagePdf). Runs Debian's ghostscript (`gs`) to turn PDF pages into images.
using System;
using System.Diagnostics;
using System.IO;

namespace ConvertPDF
{
    public class PDFConvert
    {
        /// <summary>
        /// Writes pages pFirstPage..pLastPage of pPdf as <pJpg without extension>_01.jpg, _02.jpg...
        /// with the ghostscript device pDevice ("jpeg") at pXRes x pYRes dpi. Waits for ghostscript to end.
        /// </summary>
        public void ConvertpdfTojpg(string pPdf, string pJpg, int pFirstPage, int pLastPage, string pDevice, int pXRes, int pYRes)
        {
            string lBaseName = pJpg.Substring(0, pJpg.Length - Path.GetExtension(pJpg).Length);
            string[] lArgs =
            {
                "-q", "-dNOPAUSE", "-dBATCH", "-dSAFER",
                "-sDEVICE=" + pDevice,
                "-dFirstPage=" + pFirstPage,
                "-dLastPage=" + pLastPage,
                "-r" + pXRes + "x" + pYRes,
                "-sOutputFile=" + lBaseName + "_%02d.jpg",
                pPdf
            };
            ProcessStartInfo lInfo = new ProcessStartInfo("gs", "\"" + string.Join("\" \"", lArgs) + "\"");
            lInfo.UseShellExecute = false;
            using (Process lProcess = Process.Start(lInfo))
            {
                lProcess.WaitForExit();
                if (lProcess.ExitCode != 0)
                {
                    throw new Exception("ghostscript failed on " + pPdf + " (exit code " + lProcess.ExitCode + ")");
                }
            }
        }
    }
}
