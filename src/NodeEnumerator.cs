/*
 * Steps through TreeNode2 nodes from a given start node. It moves forward through Next and
 * FindRoot, or backward through Parent and FindLast, and climbs Previous links when no direct step
 * exists.
 */
using System;
using System.Collections.Generic;

internal struct NodeEnumerator<T> : IEnumerator<T>
{
 internal TreeNode2<T> node;
 internal NodeEnumerator(TreeNode2<T> start)
 {
 node = start;
 }
 public bool HasNode()
 {
 return (node != null);
 }
 public T Current
 {
 get 
 {
 // There is no position before the first element: Current returns the start node right away, and
 // the first MoveNext moves past it.
 if (node != null)
 {
 return (node.Value);
 }
 throw new InvalidOperationException();
 }
 }
 object System.Collections.IEnumerator.Current
 {
 get { return Current; }
 }
 void IDisposable.Dispose()
 {
 }
 void System.Collections.IEnumerator.Reset()
 {
 throw new NotSupportedException();
 }
 public bool MoveNext()
 {
 if (node == null)
 {
 return false;
 }
 if (node.Next != null)
 {
 node = node.Next.FindRoot();
 }
 else
 {
 TreeNode2<T> previous;
 do
 {
 previous = node;
 // Climbs while the current node was its predecessor's Next. It stops at the first node reached
 // another way, or at null, which ends the enumeration.
 node = node.Previous;
 }
 while(node != null && node.Next == previous);
 }
 return (node != null);
 }
 public bool MovePrevious()
 {
 if (node == null)
 {
 return false;
 }
 if (node.Parent != null)
 {
 node = node.Parent.FindLast();
 }
 else
 {
 TreeNode2<T> previous;
 do
 {
 previous = node;
 node = node.Previous;
 }
 while(node != null && node.Parent == previous);
 }
 return (node != null);
 }
}
