#nullable enable annotations
namespace System.Runtime.CompilerServices;

using System.CodeDom.Compiler;

[GeneratedCode("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
internal sealed class CallSiteLocationAttribute(int version, string data) : Attribute;
