/*
 * Holds the targetable object a mission refers to, in a public field.
 */
using UnityEngine;

public class Mission {
	public ITargetable target;
}
