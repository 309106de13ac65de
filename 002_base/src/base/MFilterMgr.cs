using System;
using NativeLayout;
using Microsoft.VisualC;
using System.Runtime.CompilerServices;

public partial class MFilterMgr
{
	private unsafe CMapStringToOb* mLimMap;

	private unsafe PDAFilterTable* mPDAFilterTable;

	public bool mIsIndivid;

	public static int minitialize()
	{
		return 0;
	}

	public static int mterminate()
	{
		return 0;
	}

	public unsafe MFilterMgr()
	{
		checked
		{
			this.mLimMap = null;
			this.mPDAFilterTable = null;
			this.mIsIndivid = false;
			CMapStringToOb* ptr = (CMapStringToOb*)Module1.@new(28u);
			bool flag = false;
			CMapStringToOb* result;
			try
			{
				if (ptr != null)
				{
					result = Module1.MapResizeObjects(ptr, 10);
					flag = true;
				}
				else
				{
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.DeleteObject), (void*)ptr);
				}
			}
			this.mLimMap = result;
			PDAFilterTable* ptr2 = (PDAFilterTable*)Module1.@new(32u);
			flag = false;
			PDAFilterTable* result2;
			try
			{
				if (ptr2 != null)
				{
					result2 = Module1.ra(ptr2);
					flag = true;
				}
				else
				{
					result2 = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.DeleteObject), (void*)ptr2);
				}
			}
			this.mPDAFilterTable = result2;
		}
	}

	public void Dispose()
	{
		GC.SuppressFinalize(this);
		this.Cleanup();
	}
}
