namespace VelneLio.ClientLib.Implementations {
  /// <summary>
  /// The REST interface of the upload server.
  /// </summary>
  public static class VelneLioRestClient {
    /// <summary>
    /// The version segment of every request path, as in "api/v1/upload/TransferBytes".
    /// </summary>
    public static string ApiVersion {
      get {
        return "v1";
      }
    }
  }
}
