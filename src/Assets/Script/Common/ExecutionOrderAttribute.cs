using System;

/// <summary>
/// スクリプトの実行順（小さいほど先）
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ExecutionOrderAttribute : Attribute
{
	public readonly int order;

	public ExecutionOrderAttribute(int _Order)
	{
		order = _Order;
	}
}
