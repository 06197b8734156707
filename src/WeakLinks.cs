/*
 * Holds weak references to an owner and a parent, so neither is kept alive by this object, plus a
 * strongly held Context.
 */
using System;

sealed class WeakLinks
{
	public WeakReference OwnerRef;
	public WeakReference ParentRef;
	public ContextData Context;
	public WeakLinks()
	{
	}
}
