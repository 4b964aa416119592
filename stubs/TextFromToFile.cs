// Replacement for the TextFromToFile library: reads a text file of the site folder as lines.
using System.Collections;
using System.IO;
using System.Web.UI;

namespace TextFromToFile
{
    public class TextFromFile
    {
        private readonly string folder;

        public TextFromFile(Page page, string subFolder)
        {
            folder = Path.Combine(page.Request.PhysicalApplicationPath, subFolder);
        }

        public ArrayList GetTextFromFileAsArray(string fileName, bool skipEmptyLines)
        {
            ArrayList lines = new ArrayList();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, fileName)))
            {
                if (!skipEmptyLines || line.Trim().Length > 0)
                    lines.Add(line);
            }
            return lines;
        }
    }
}
