/*
 * Void-returning counterparts of Delegate0 to Delegate3, for zero to three parameters.
 */
namespace vsmPanel.Lib;

public delegate void VoidDelegate0();

public delegate void VoidDelegate1<T1>(T1 param1);

public delegate void VoidDelegate2<T1, T2>(T1 param1, T2 param2);

public delegate void VoidDelegate3<T1, T2, T3>(T1 param1, T2 param2, T3 param3);
