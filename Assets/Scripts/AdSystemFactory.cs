/*
 * Maps an ad network name to a new IAdSystem instance; any name other than exactly "Chartboost" or
 * "AdMob" yields null.
 */
using System.Collections.Generic;
using UnityEngine;


public class AdSystemFactory {


	public  AdSystemFactory(){}


	
   public  IAdSystem Make(string adSystemType){
	  
		switch (adSystemType) {
			case "Chartboost":   
			return new AdSystemChartboost();
			
			case "AdMob":   
			return new AdSystemAdMob();
		}

      return null;
   }





}
