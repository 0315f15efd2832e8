/*
 * Holds one shared stack of UI components, with the top at index 0. update offers input from the
 * top down until a component claims it by returning true. draw paints from the bottom up, so the
 * top component lands last.
 */
using System.Collections.Generic;

using EntityEngine;

namespace UIEngine
{
	public class UIContainer{
		
		private List<UIComponent> stack;
		
		private static UIContainer single;
		
		public static UIContainer getContainer(){
			if(single==null){
				single = new UIContainer();
			}
			return single;
		}
		
		public int getStackSize(){
			return stack.Count;
		}
		
		private UIContainer(){
			stack = new List<UIComponent>();
		}
		
		/// <summary>
		/// The list is indexed directly, so an empty stack throws.
		/// </summary>
		public bool isOnTop(UIComponent comp){
			return stack[0]==comp;
		}
		
		public void push(UIComponent comp){
			stack.Insert(0, comp);
		}
		
		public void pop(){
			stack.RemoveAt (0);
		}
		public void pop(UIComponent comp){
			stack.Remove (comp);
		}
		
		public void flush(){
			stack.Clear();
		}
		
		/// <summary>
		/// Pops from the top until at most i components remain.
		/// </summary>
		public void flushToSize(int i){
			while(stack.Count>i) pop ();
		}
		
		public bool update(World w){
			int i;
			for(i = 0;i<stack.Count;i++){
				UIComponent c = stack[i];
				if(c.update (w)) return true;
				// A component that popped itself moved the ones beneath it up by one.
				if(!stack.Contains(c)) i--;
			}
			return false;
		}
		
		public void draw(World w){
			int i;
			for(i = stack.Count-1;i>=0;i--){
				stack[i].draw (w);
			}
		}
		
	}
}
