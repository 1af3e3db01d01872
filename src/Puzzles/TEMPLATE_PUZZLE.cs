/*
 * Keeps solved and enabled flags, both false at construction; process acts only while enabled and
 * not yet solved.
 */
using UnityEngine;

namespace Puzzles{
	public class TEMPLATE_PUZZLE{
		bool solved;
		bool enabled;
		public TEMPLATE_PUZZLE(){
			solved = false;
			enabled = false;
		}
		
		public bool isSolved(){
			return solved;
		}
		
		public void enable(){
			enabled = true;
		}
		
		public void process(){
			if(enabled && !solved){
				
			}
		}
		
		
	}
	
}
