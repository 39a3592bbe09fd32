using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEditor.Lumin.Packaging.Mabu {
  public abstract class SimpleList<T> : IMabuElement {
    public string Key { get { return _Key; } }
    public string[] Values { get { return _Items.Select(i => i.ToString()).ToArray(); } }
    private List<T> _Items = new List<T>();
    private string _Key;

    public SimpleList (string key) {
      _Key = key;
    }

    public void Add (T item) {
      _Items.Add(item);
    }

    public override string ToString () {
      if (_Items.Count == 0) { return ""; }
      var result = new StringBuilder();
      result.AppendLine(string.Format("{0} = \\", Key));
      foreach(var v in Values) {
        result.AppendLine(string.Format("{0}{1} \\", "\t", v));
      }
      return result.ToString();
    }
  }

  public class DataFileList : SimpleList<DataFileList.Mapping> {
    public DataFileList () : base("DATAS") { }

    public struct Mapping {
      public string LocalName { get; set; }
      public string PackageName { get; set; }

      public Mapping(string localFile, string packageDirectory = null) {
        LocalName = localFile;
        PackageName = packageDirectory != null ? Utils.PathHelper.ToPortablePath(System.IO.Path.Combine(packageDirectory, System.IO.Path.GetFileName(LocalName))) : packageDirectory;
      }

      public override string ToString () {
        Func<string, string> dress = s => s.IndexOf(" ") == -1 ? s : string.Format("\"{0}\"", s);
        return string.IsNullOrEmpty(PackageName) ? dress(LocalName) : string.Format("{0} : {1}", dress(LocalName), dress(PackageName));
      }
    }
  }

  public class UsesList : SimpleList<string> {
    public UsesList () : base("USES") { }
  }

  public class Package : IMabuDocument {
    public DataFileList Datas { get { return _Datas; } }
    public UsesList Uses { get { return _Uses; } }

    private DataFileList _Datas = new DataFileList();
    private UsesList _Uses = new UsesList();

    public IMabuElement[] Elements { get { return new IMabuElement[] { _Datas, _Uses }; } }

    public override string ToString () {
      var result = new StringBuilder();
      result.AppendLine("######### DO NOT EDIT BELOW #########");
      foreach(var e in Elements) {
        result.AppendLine(e.ToString());
        result.AppendLine();
      }
      result.AppendLine("######### DO NOT EDIT ABOVE #########");
      return result.ToString();
    }
  }
}
