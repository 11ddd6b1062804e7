using System.Reflection;
using System.Runtime.InteropServices;

// アセンブリに関する全般的な情報は以下の属性セットにより制御されます。
// アセンブリに関連付けられている情報を変更するには
// これらの属性の値を変更してください。
[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("TELDENO/ZALVIMEX")]
[assembly: AssemblyProduct("MobileFileManager")]
[assembly: AssemblyCopyright("(C)2009-2010 TELDENO/ZALVIMEX")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("0.9.0.0")]
