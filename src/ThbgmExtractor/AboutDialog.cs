using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Text;

using Selraren.Formats.Thbgm;
using TagLib.Id3v2;

namespace Selraren.Applications.ThbgmExtractor
{
    public partial class AboutDialog : System.Windows.Forms.Form
    {
        public AboutDialog()
        {
            InitializeComponent();

            var about = new StringBuilder(1024);
            // Both elements have the same property names and types, so the compiler infers a
            // single anonymous type and the loop can read Assm and Url from either one.
            var assemblies = new [] {
                new {Assm = Assembly.GetEntryAssembly(), Url = "http://tools.example/works/ThbgmExtractor/"},
                new {Assm = Assembly.GetAssembly(typeof(TagLib.Tag)), Url = "https://github.com/mono/taglib-sharp"},
            };

            foreach (var assm in assemblies) {
              // GetTitleFromAssembly returns an empty string when the assembly has no title
              // attribute, so the line then starts with the space before the version.
              about.AppendFormat("{0} {1}", GetTitleFromAssembly(assm.Assm), assm.Assm.GetName().Version);
              about.AppendLine();
              about.AppendLine(GetCopyrightFromAssembly(assm.Assm));
              about.AppendLine(assm.Url);
              about.AppendLine();
            }

            about.AppendLine();
            about.AppendLine();

            // EncoderConfig.Empty entries are skipped entirely, so they add neither a heading nor
            // a blank line.
            foreach (var encoderconfig in ThbgmExtractor.EncoderConfigs)
              if (encoderconfig != EncoderConfig.Empty) {
                about.AppendFormat("[{0}]", encoderconfig.Name);
                about.AppendLine();

                string path;
                FileVersionInfo ver;

                // When this returns false, path and ver are not read; only the not-found line is
                // written under the configuration name.
                if (encoderconfig.GetExecutableFullPathAndVersion(out path, out ver)) {
                  about.AppendFormat("File:            {0}", ver.FileName).AppendLine();
                  about.AppendFormat("FileDescription: {0}", ver.FileDescription).AppendLine();
                  about.AppendFormat("FileVersion:     {0}", ver.FileVersion).AppendLine();
                  about.AppendFormat("Product:         {0}", ver.ProductName).AppendLine();
                  about.AppendFormat("ProductVersion:  {0}", ver.ProductVersion).AppendLine();
                }
                else {
                  about.AppendLine("(executable file not found)");
                }

                about.AppendLine();
              }

            textBoxAbout.Text = about.ToString();
            // Puts the caret at the start of the text with nothing selected.
            textBoxAbout.Select(0, 0);
        }

        string GetCopyrightFromAssembly(Assembly assm)
        {
          // The false argument ignores inherited attributes. The as-cast on FirstOrDefault yields
          // null when the attribute is absent, which becomes an empty string below.
          var copyright = assm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false).FirstOrDefault()
              as AssemblyCopyrightAttribute;

          if (copyright == null)
            return string.Empty;
          else
            return copyright.Copyright;
        }

        string GetTitleFromAssembly(Assembly assm)
        {
            var title = assm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false).FirstOrDefault()
                as AssemblyTitleAttribute;

            if (title == null)
                return string.Empty;
            else
                return title.Title;
        }
    }
}
