/*
 * What the mabu packaging tool is given (the SDK, the .package file, the output folder and the
 * signing certificate) and the shape of the key = value lists its files are made of.
 */
namespace UnityEditor.Lumin.Packaging.Mabu {
  public interface IMabuContext {
    SDK SDK { get; }
    string PackageFile { get; }
    string OutDir { get; }
    string CertPath { get; }
  }

  public interface IMabuElement {
    string Key { get; }
    string[] Values { get; }
  }

  public interface IMabuDocument {
    IMabuElement[] Elements { get; }
  }
}
