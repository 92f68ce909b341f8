/*
 * Wraps a MIME type string; the private constructor allows only the three static instances, and
 * ToString gives back the stored text.
 */
namespace Selraren {
  public sealed class MimeType {
    public static readonly MimeType TextPlain = new MimeType("text/plain");
    public static readonly MimeType AudioXMpegUrl = new MimeType("audio/x-mpegurl");
    public static readonly MimeType ApplicationXspfXml = new MimeType("application/xspf+xml");

    private readonly string type;

    private MimeType(string type)
    {
      this.type = type;
    }

    public override string ToString()
    {
      return type;
    }
  }
}
