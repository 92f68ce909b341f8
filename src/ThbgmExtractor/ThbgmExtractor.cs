/*
 * Application entry point: Main sends console output and errors into an in-memory log, then loads
 * product definitions, encoder settings and saved config from the executable's directory, and runs
 * the main dialog. A command-line argument either opens a saved extraction config or, if it
 * matches a known product, starts a default extraction once the dialog is shown. The product list
 * merges embedded definitions with info files found beside the executable, newest first. Config is
 * saved against the product list after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;
using Selraren.IO;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  public static class ThbgmExtractor {
    public static StringBuilder Log {
      get { return log; }
    }

    internal static object LogLockObject {
      // Returns the writer created in Main, so this is null until Main has run.
      get { return logWriter; }
    }

    /// <summary>
    /// The capacity counts characters, not bytes, and the builder still grows past it.
    /// </summary>
    private static StringBuilder log = new StringBuilder(1024 * 1024); // size=1MB
    private static TextWriter logWriter;
    private static ReadOnlyCollection<ProductInfo> products;
    private static ReadOnlyCollection<EncoderConfig> encoderConfigs;
    private static string searchDirectory;

    public static CultureInfo Culture {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    public static ReadOnlyCollection<ProductInfo> Products {
      get { return products; }
    }

    public static ReadOnlyCollection<EncoderConfig> EncoderConfigs {
      get { return encoderConfigs; }
    }

    public static string VersionString {
      get { return String.Format("{0} {1}", Application.ProductName, Application.ProductVersion); }
    }

    [STAThread]
    public static void Main(string[] args)
    {
      // This must come first so that messages written while loading below end up in Log.
      logWriter = TextWriter.Synchronized(new StringWriter(log));

      Console.SetOut(logWriter);
      Console.SetError(logWriter);

      // Product info files, the encoder config and Config are all read from this directory, so it
      // must be set before the reload calls.
      searchDirectory = Path.GetDirectoryName(Application.ExecutablePath);

      ReloadProductInfoes();
      ReloadEncoderConfig();
      Config.Load(searchDirectory);

      Application.EnableVisualStyles();
      Application.DoEvents();

      using (var dialog = new MainDialog()) {
        if (0 < args.Length) {
          if (PathUtils.AreExtensionEqual(args[0], ExtractionConfig.FileExtension)) {
            dialog.LoadExtractionConfig(args[0], true);
          }
          else {
            // If no product matches, nothing is extracted and the dialog simply opens.
            var product = ProductInfo.FindMatchedProduct(args[0], products);

            if (product != null) {
              // デフォルトから設定された抽出を行う
              var extractionConfig = new ExtractionConfig();

              extractionConfig.Product = product;
              extractionConfig.BgmSourcePath = product.InstalledBgmSourcePath;
              extractionConfig.EncoderConfig = EncoderConfig.Empty;
              // Every track of the product becomes a Track, so the default extraction covers the
              // whole product.
              extractionConfig.Tracks = product.Tracks.Select(trackInfo => new Track(trackInfo)).ToList().AsReadOnly();

              dialog.ExtractOnShown(extractionConfig);
            }
          }
        }

        Application.Run(dialog);
      }

      Config.Save(products);
    }

    internal static void ReloadProductInfoes()
    {
      // product infoの再読込
      lock (ProductInfo.EmbeddedProducts) {
        // Keyed by ProductInfo, so a loaded file equal to an embedded product under ProductInfo's
        // equality replaces that entry's date instead of adding a second entry.
        var list = new Dictionary<ProductInfo, DateTime>();

        foreach (var productInfo in ProductInfo.EmbeddedProducts) {
          list[productInfo] = productInfo.ReleaseDate;
        }

        foreach (var pair in LoadProductInfo(searchDirectory)) {
          var releaseDate = pair.Value.ReleaseDate;

          // Files with no release date are dated by the file's last write time instead.
          if (releaseDate == DateTime.MinValue) {
            releaseDate = File.GetLastWriteTime(pair.Key);
          }

          list[pair.Value] = releaseDate;
        }

        // Newest first: a product dated 2010 sorts before one dated 2008.
        products = list
          .OrderByDescending(pair => pair.Value)
          .Select(pair => pair.Key)
          .ToList()
          .AsReadOnly();

        // Saved settings are applied again to the rebuilt list.
        Config.Load(searchDirectory, products);
      }
    }

    private static Dictionary<string, ProductInfo> LoadProductInfo(string searchDirectory)
    {
      var dict = new Dictionary<string, ProductInfo>();

      try {
        foreach (var infoFile in ProductInfo.SearchProductInfoFiles(searchDirectory, SearchOption.TopDirectoryOnly)) {
          // A file that fails to load is logged and skipped, including a repeated path, which
          // makes Add throw.
          try {
            var info = ProductInfo.LoadFrom(infoFile);

            Console.WriteLine("loaded: {0} ({1})", infoFile, info.Title);

            dict.Add(infoFile, info);
          }
          catch (Exception ex) {
            Console.Error.WriteLine("file: {0}{1}{2}", infoFile, Environment.NewLine, ex);
            continue;
          }
        }
      }
      catch (Exception ex) {
        // A failure of the search itself still returns whatever was collected, possibly an empty
        // dictionary.
        Console.Error.WriteLine(ex);
      }

      return dict;
    }

    internal static void ReloadEncoderConfig()
    {
      // エンコーダー設定の再読込
      try {
        encoderConfigs = EncoderConfig.LoadFrom(
          Path.Combine(searchDirectory, EncoderConfig.ConfigFileName)
        );
      }
      catch (Exception ex) {
        // On any failure, the list falls back to a single Empty config, so callers still get one
        // entry.
        encoderConfigs = Array.AsReadOnly(new EncoderConfig[] {EncoderConfig.Empty});

        Console.Error.WriteLine(ex);
      }
    }

    static ResourceManager resourceManager = new ResourceManager("Selraren.Applications.ThbgmExtractor.Texts", typeof(ThbgmExtractor).Assembly);
    static CultureInfo resourceCulture = null;

    public static string GetText(string name, params object[] args)
    {
      // An unknown name gives an empty format string, so the result is empty and args are ignored.
      // A null culture uses the current UI culture.
      return String.Format(resourceManager.GetString(name, resourceCulture) ?? String.Empty, args);
    }
  }
}
