/*
 * Generic delegates for zero to three parameters, with the result type listed first, unlike Func.
 */
namespace vsmPanel.Lib;

public delegate TR Delegate0<TR>();

public delegate TR Delegate1<TR, T1>(T1 param1);

public delegate TR Delegate2<TR, T1, T2>(T1 param1, T2 param2);

public delegate TR Delegate3<TR, T1, T2, T3>(T1 param1, T2 param2, T3 param3);
