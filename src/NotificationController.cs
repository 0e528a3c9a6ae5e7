/*
 * Keeps an on/off flag in PlayerPrefs under "Notifications", where a missing key means enabled,
 * and schedules Android local notifications for when fuel and PvP energy refill, using GameState
 * values. Every scheduling path cancels all pending notifications first, so repeated calls replace
 * the old times rather than adding to them.
 */
using UnityEngine;

public static class NotificationController {

	public static bool IsNotificationEnabled() {
		int enabled = PlayerPrefs.GetInt("Notifications",1);
		// Any stored value other than 1 counts as disabled.
		if(enabled == 1){
			return true;
		}
		return false;
	}

	public static void SetNotificationsState(bool newState) {
		int enableInt = (newState)? 1 : 0;
		PlayerPrefs.SetInt("Notifications",enableInt);
		if(newState){
			SetEnergyNotifications();
		}
		else {
			ClearAllNotifications();
		}
	}
	
	public static void ClearAllNotifications() {
		SA_Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
	}

	public static void SetEnergyNotifications() {
		if(!IsNotificationEnabled()){
			return;
		}
		ClearAllNotifications(); //clear all notifications before setting new times.

		if(GameState.me.energy < GameState.me.maxEnergy) {
			// For example, energy 3, maxEnergy 5 and fuelRegenRate 300 give difference 2 and a
			// delay of 600.
			int difference = GameState.me.maxEnergy - GameState.me.energy;
			int time = difference * GameState.fuelRegenRate;

			// A regen rate of zero or below yields no notification.
			if(time > 0) {
				SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Star Battleships","Your Fuel tanks are full.", time);
			}
		}
		if(GameState.me.energyPvp < GameState.me.maxEnergyPvp) {
			int difference = GameState.me.maxEnergyPvp - GameState.me.energyPvp;
			int time = difference * GameState.energyRegenRate;

			if(time > 0) {
				SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Star Battleships","New Bounty Contracts have arrived.", time);
			}
		}
	}
	
	public static void SetTestNotifications() {
		if(!IsNotificationEnabled()){
			return;
		}
		ClearAllNotifications(); //clear all notifications before setting new times.
		// Fixed delay of 1 for both messages, whatever the game state.
		int time = 1;
		SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Star Battleships","Your Fuel tanks are full.", time);
		SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification("Star Battleships","New Bounty Contracts have arrived.", time);
	}

}
