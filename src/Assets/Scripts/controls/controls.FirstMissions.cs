/*
 * Refreshes the cab control panel to match the train being driven, picks the free-hunt task for a
 * newly selected train, and runs the scripted hint sequences of the first missions.
 * set_controls_for_train_type reads the train's capability flags and the mission progress
 * (mission_complete_value, currentMission, free_hunt_mode) to show or hide buttons and lamps, and
 * starts or stops the door, fuel and speed-limit coroutines.
 * set_switched_train_targets_in_free_hunt_mode scans targets for the first unfinished task
 * involving the wagon at train.index_for_target, writes currentTarget, and tells pathanalizer and
 * signal_arrow_on_screen what to display. The mission_N_help coroutines poll shared state such as
 * currentTarget, train flags and signal_arrow_on_screen.target_dist every 0.1 s, and post a
 * localized hint once each step's condition is met.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;


public partial class controls : MonoBehaviour,IDataPersistence {

	/// <summary>
	/// Rebuilds the panel from the current train's flags. Several widgets need both a train
	/// capability and either free-hunt progress past a threshold or one specific mission number.
	/// Besides the UI, it resets door_anim, clears insidelight_status on trains without door
	/// control, and starts or stops the door, fuel and speed-check coroutines.
	/// </summary>
	void set_controls_for_train_type(){

			open_door_progress.fillAmount=0; //progress = 0;

			repair_parent.SetActive(false);

			insidelight_lamp.gameObject.SetActive(train.insidelight_status);
			headlight_lamp.gameObject.SetActive(train.headlight_status);
			insideLight_image.gameObject.SetActive (train.allow_door_open);
			cur_disconnect_image.gameObject.SetActive (train.allow_connection);//back;

			// The measuring control appears only after free-hunt progress 22, or in mission 23 or
			// 26, and only if the train has a measuring wagon. GetTrackMeasureWagon returning -1
			// is treated as no wagon. Example: progress 25 outside free hunt in mission 10 hides
			// it.
			if((mission_complete_value>=22 && free_hunt_mode) || (currentMission == 23 || currentMission == 26)){
				if(train.GetTrackMeasureWagon()!=-1){ 
					measure_track_image.gameObject.SetActive(true);
					measure_track_image_lamp.gameObject.SetActive (train.GetTrackMeasureWagonStatus ());//back;
				}
				else{
					measure_track_image.gameObject.SetActive (false);
				}
			}
			else{
				measure_track_image.gameObject.SetActive (false);//back;
			}


			if(train.grinding_train){//show grind control with upgrade
				if((mission_complete_value >= 23 && free_hunt_mode) || currentMission == 24){
					grinding_image.gameObject.SetActive(true);
					// The lamp is refreshed only once timer exceeds 0.1. Until then it keeps
					// whatever state it already had.
					if(timer>0.1f){
						grinding_image_lamp.gameObject.SetActive (train.GetGrinderStatus ());//back;
					}
				}
				else{
					grinding_image.gameObject.SetActive(false);
				}
			}else{
				grinding_image.gameObject.SetActive(false);
			}

		// Same gating pattern as grinding, with free-hunt threshold 28 or mission 29.
		if(train.raildirtclean_train){//show rail clean control with upgrade
			if((mission_complete_value >= 28 && free_hunt_mode) || currentMission == 29){
				raildirtclean_image.gameObject.SetActive(true);
				if(timer>0.1f){
					raildirtclean_image_lamp.gameObject.SetActive (train.GetRailCleanStatus ());//back;
				}
			}
			else{
				raildirtclean_image.gameObject.SetActive(false);
			}
		}else{
			raildirtclean_image.gameObject.SetActive(false);
		}
					
		// The cruise-control lamp is switched off on every refresh, whatever the train.
		cruise_control_image_lamp.gameObject.SetActive (false);//back;
		all_power_lamp.gameObject.SetActive (train.all_power_status);//back;

		if (train.allow_door_open) { //if control is able to open doors (locomotive)
				cur_door_image.gameObject.SetActive (true);//----->>>
				cur_door_image.GetComponent<BoxCollider>().enabled = true;	//changeable in train; here now
				door_status_lamp.enabled = true;
				door_1_image.enabled = true;
				door_2_image.enabled = true;
				//if wagon contains passengers
				if(train.doors_status){
					StopCoroutine("Check_Open_Door_Pereodicaly");
					StartCoroutine("Check_Open_Door_Pereodicaly");
				}
				door_anim = -1;
				
				// In keyboard-driven free hunt there are two outcomes. With no task (-10) while
				// coupled, or on a train that cannot couple, the passenger hint is shown once,
				// guarded by door_message_ones. Otherwise a coupled train with a real task that is
				// not a sorting hill (type 10) gets the task-type window 0.5 s later.
				if(free_hunt_mode && keyboard_input_enabled){
					if((currentTarget==-10 && train.connect_status==true) || train.allow_connection==false){
						if(!door_message_ones){
							ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehuntpass"], 0, 5, true);
						door_message_ones=true;
						}
					}else
					if(train.connect_status==true && currentTarget>=0 && targets[currentTarget].type!=10){//if not a sorting hill
						Invoke("select_target_type_window",0.5f);
					}
				}
			
		} else {
			cur_door_image.gameObject.SetActive (false);//----->>>
			cur_door_image.GetComponent<BoxCollider>().enabled = false;	
			
			door_status_lamp.enabled = false;
			door_1_image.enabled = false;
			door_2_image.enabled = false;
			
			// Trains without door control cannot load passengers, so loading and door polling stop
			// and both door flags are cleared. This leaves no door logically open or moving.
			StopCoroutine("Passenger_Load_Progress");
			StopCoroutine("Check_Open_Door_Pereodicaly");

			train.doors_status = false;
			train.doors_moving = false;
		}
				
			
		if (train.is_electric) {
				fuel_parent.SetActive (false);
			
				// Electric trains use no fuel. The running flag is cleared so that a later
				// fuel-using train passes the check below and restarts the coroutine.
				StopCoroutine ("train_fuel_coroutine");
				fuel_coroutine_running = false;
		} else {
				fuel_parent.SetActive (true);
				// Fuel shown as a fraction of the starting amount. Example: 15 of 100 gives 0.15,
				// which is below 0.2 and picks the warning color.
				fuel_slider.value = train.fuel / train.fuel_start;
		
			fuel_slider_image.color=fuel_slider.value<0.2f?fuel_warning_color:fuel_normal_color; //color when <20% left
			
				// fuel_coroutine_running prevents a second copy of the fuel loop when the panel is
				// refreshed.
				if (!fuel_coroutine_running) {
					StartCoroutine ("train_fuel_coroutine");//analog of update, but more rare
				}

		}

		if (train.contains_snowplow_wagon) {
				snowplow_image.gameObject.SetActive (true);//-->>>
				snowplow_image_lamp.enabled = true;
		}else {
			snowplow_image.gameObject.SetActive (false);//-->>>
			// The collider is disabled along with the image, so the hidden button cannot be
			// clicked.
			snowplow_image.GetComponent<BoxCollider>().enabled = false;

			snowplow_image_lamp.enabled = false;
		}

		if (train.contains_repair_wagon) {
				crane_image.gameObject.SetActive (true);	//customisable				
				crane_image_lamp.enabled=true;

				// The repair path is highlighted when repair_mode is near 1 and hidden when it is
				// near 0. Values in between leave the highlight as it was.
				if(train.repair_mode>0.999f){
					pathanalizer.highlight_repair_path();
				}
				if(train.repair_mode<0.001f){
					pathanalizer.highlight_repair_path_hide();
				}
		} else{
			crane_image.gameObject.SetActive (false);
			crane_image.GetComponent<BoxCollider>().enabled = false;
			crane_image_lamp.enabled=false;
			pathanalizer.highlight_repair_path_hide();
		}

			if (train.track_repair_train){
				// Track repair is available after free-hunt progress 20 or in mission 21. Its lamp
				// always starts off here.
				if((free_hunt_mode && mission_complete_value >=20) || (currentMission == 21)){ 
					repair_track_image.gameObject.SetActive (true);	//customisable				
					repair_track_image_lamp.gameObject.SetActive (false);//back;
				}
				else{
					repair_track_image.gameObject.SetActive (false);
				}
			}else{
				repair_track_image.gameObject.SetActive (false);
			}

		if(train.raildirtclean_train){
			// Updates the rail cleaner first, so the slider shows its current load from
			// RailCleanerLoad(0), labelled with the localized water text.
			train.RailCleanerUpdate();
			repair_slider_control(train.RailCleanerLoad(0),true,LocalDictionary.dictionary["water"]);
		}

			// The inside light is only meaningful on trains with door control, so it is forced off
			// elsewhere.
			if (!train.allow_door_open && train.insidelight_status) { 

				train.insidelight_status = false;
			} 


			// The speed-limit panel shows for a broken-wheel wagon, a block limit or a wagon
			// limit; -1 means no limit. The periodic speed check only starts for the wagon-based
			// cases, not for a block limit alone, and checkSpeedPereodicaly_running prevents
			// duplicates.
			if (train.contains_broken_wheels_wagon || train.speed_limit_in_block_cur != -1 || train.wagon_speed_limit != -1) {//if train contains broken wheels wagon or cur position contains speedlimit < 0 (no do not show as normall if not during process)

				if (train.contains_broken_wheels_wagon || train.wagon_speed_limit != -1) {
					if (!checkSpeedPereodicaly_running) {
						StartCoroutine (Check_Speed_Pereodicaly ());
					}
				}

				// The wheel-break sound plays only while the limit panel is not yet visible, so it
				// sounds when the limit first appears rather than on every refresh. A negative
				// wagon index skips it.
				if (train.contains_broken_wheels_wagon && !speed_limit.gameObject.activeInHierarchy) {
					int broken_wheel_wagon_number = train.GetBrokenWheelsWagon ();
					if (broken_wheel_wagon_number >= 0) {
						audiomanager.Play_Positional_Sound_Parented_by_Type (audiomanager.wheels_break, train.wagon_tc [broken_wheel_wagon_number].gameObject, 600, 1);
					}
				}

				// ShowSpeedLimit(true) is started on every refresh in this branch. Hiding starts
				// only if the panel is currently active.
				StartCoroutine (ShowSpeedLimit (true));

			} else {
				if (speed_limit.gameObject.activeInHierarchy) {
					StartCoroutine (ShowSpeedLimit (false)); 
				}
			}

	}

	/// <summary>
	/// In free hunt, chooses the task to pursue after switching trains. It stops the periodic
	/// target check, releases the old task's path reservation, restores the old task's wagon
	/// colors, and then searches targets. The search matches the name of
	/// train.wagon_tc[train.index_for_target].ft in one of two task formats: by gameobject name
	/// equality, or by substring of targetString.
	/// </summary>
	void set_switched_train_targets_in_free_hunt_mode(){  //выбор первой цели при смене поезда при наличии заданий (вагонов)
		
		if(free_hunt_mode){
			
			StopCoroutine("Check_Target_Pereodicaly");
			check_target_pereodicaly_running = false;
			
			// This uses currentTarget before it is overwritten below. The release therefore has to
			// come first, or the old path would stay reserved.
			if(target_path_reserved){
				pathanalizer.dereserve_station_path(targets[currentTarget].station,targets[currentTarget].path,last_train_id);
				target_path_reserved=false;
			}
			
			if (currentTarget >= 0) {
				// Wagons of a waiting (type 2) or destination (type 1) task are reset to their
				// default color before a new task is chosen.
				if ((targets [currentTarget].type == 2 || targets [currentTarget].type == 1) && targets [currentTarget].wagons_tc.Length >= 1) { //когда стоят в назначении или в ожидании
					for (int i = 0; i < targets [currentTarget].wagons_tc.Length; i++) {
						targets [currentTarget].wagons_tc [i].set_free_to_defaultcolor();
					}
				}
			}
			
			// Without coupled wagons there is no task (-10). The arrow points at the train itself
			// and the target display is cleared with -1.
			if (train.connect_status == false) { //отсутствует состав
				currentTarget = -10;
				signal_arrow_on_screen.Set_Train_to_Display (train.gameObject);
				pathanalizer.displaytarget_by_num_queue (-1, 0, 1);
			} else { //есть состав
				signal_arrow_on_screen.Set_Train_to_Display (null);
				currentTarget = -10; //не найдено подходяще задание (без учёта types 3)
								
				// currentTarget stays -10 unless a match is found. In the gameobject format, an
				// unfinished type-1 entry (completeTime < -99) yields i-1, the entry just before
				// the send. Example: entries [1]=stop and [2]=unfinished send for wagon W give
				// currentTarget 1.
				for (int i = 0; i < targets.Length; i++) {
					if(targets[i].gameobject != null){ //старая система заданий
						if (targets [i].gameobject.name == train.wagon_tc [train.index_for_target].ft.name && targets [i].type == 1) {
							if (targets [i].completeTime < -99) {
								currentTarget = i - 1; //пункт назначения (станция, куда нужно привести, тип 1)
								break;
							}
						} else {
							if (targets [i].gameobject.name == train.wagon_tc [train.index_for_target].ft.name && targets [i].type == 2 && targets [i].station == 1) {//если пункт выгрузки, то сортгора
								// For an unload at station 1, i advances to the next type-1 entry,
								// and that entry's predecessor is taken if it is unfinished.
								// Because this moves the outer loop's i, the skipped entries are
								// never examined on their own.
								i++;
								while (i < targets.Length && targets [i].type != 1) {//туда прибыл, оттуда уже никуда не отправлялся
									i++;
									if (i >= targets.Length) {
										break;
									}
								}
								if (i >= targets.Length) {
									break;
								}
								if (targets [i].completeTime < -99) {
									currentTarget = i - 1; //пункт назначения (станция, куда нужно привести, тип 1)
									break;
								}
							}
						}
											
					}else{ //новая система заданий
						// In the targetString format, an unfinished send naming the wagon triggers
						// a forward search from i for an entry that names it and where
						// is_target_wagon_in_target holds. If none is found, the search goes
						// backward from i-1. Either way the outer loop ends, possibly with
						// currentTarget still -10.
						if(targets[i].targetString!=null && targets [i].type==1 && targets[i].targetString.Contains(train.wagon_tc [train.index_for_target].ft.name) ){ //это отправка текущего вагона
						if(targets[i].completeTime<-99){//если задание отправки ещё не выполнено
							bool found = false;
							for(int j = i; j < targets.Length; j++){ //сначала смотрим ближе к месту текущего исполнения
								if(targets[j].targetString.Contains(train.wagon_tc [train.index_for_target].ft.name) && is_target_wagon_in_target(j)){
									found = true;
									currentTarget=j;
									break;
								}
							}
							if(found){
								break;
							}else{ //если такой отправки дальше нет, прибавляем подходящую выгрузку
								for(int j = i-1; j >= 0; j--){
								if(targets[j].targetString.Contains(train.wagon_tc [train.index_for_target].ft.name) && is_target_wagon_in_target(j)){ //если подходящая выгрузка найдена

										currentTarget=j;
										break;
									}
								}
								break;
							}
						}
					}
						// Sorting-hill entries (type 10) are checked for both formats. On a level
						// without a hill, task 0 is set and the method returns early, skipping the
						// display code and the type 8 check below.
						if(targets[i].type==10){ //сортгора
							if(!level_with_sorting_hill){
								currentTarget = 0;
								signal_arrow_on_screen.Set_Train_to_Display (train.gameObject);
								pathanalizer.displaytarget_by_num_queue(-1,0, 1);
								return;
							}
							if(targets[i].completeTime<-99 && is_target_wagon_in_target(i)){
								// While set_target_to_freetrain_unsorted_running is set and the
								// last target before coupling was the entry just before the hill,
								// that entry is kept instead of the hill itself.
								if(set_target_to_freetrain_unsorted_running && lastTargetBeforeConnect == i-1){
									currentTarget = i-1;
									break;
								}
								currentTarget = i;
								break;
							}
						}
					}
				}

				// Fallback when nothing unfinished was found. Every send entry for this wagon is
				// reset to -100, which passes the < -99 test, so its tasks restart. found stays
				// true until the first match fixes currentTarget.
				if(currentTarget==-10){//если не найден ни один вагон из 


					bool found=true;
					for(int i = 0; i < targets.Length; i++){
						if(targets[i].gameobject != null){ //старые задания
							if (targets [i].gameobject.name == train.wagon_tc [train.index_for_target].ft.name && targets [i].type == 1) { //отправка
								targets[i].completeTime = -100;
								if(found){
									found=false;
									currentTarget = i - 1; //пункт назначения (станция, куда нужно привести, тип 1)
								}
							} else {
								if (targets [i].gameobject.name == train.wagon_tc [train.index_for_target].ft.name && targets [i].type == 2 && targets [i].station == 1) {//если пункт выгрузки, то сортгора
									i++;
									while (i < targets.Length && targets [i].type != 1) {//туда прибыл, оттуда уже никуда не отправлялся
										i++;
										if (i >= targets.Length) {
											break;
										}
									}
									if (i >= targets.Length) {
										break;
									}
									targets[i].completeTime = -100;
									if(found){ 
										found=false;
										currentTarget = i - 1; //пункт назначения (станция, куда нужно привести, тип 1)
									}
								}
							}
						}else{//новые задания
							if(targets[i].targetString!=null && targets[i].type==1 && targets[i].targetString.Contains(train.wagon_tc [train.index_for_target].ft.name) ){
								targets[i].completeTime=-100;
								// In the targetString format, the first reset entry also runs the
								// forward search. Later matches are still reset but no longer
								// change currentTarget.
								if(found){ //mark it, and then search ahead another 1st path where found = true;
									for(int j = i; j < targets.Length; j++){ //сначала смотрим ближе к месту текущего исполнения
										if(targets[j].targetString.Contains(train.wagon_tc [train.index_for_target].ft.name) && is_target_wagon_in_target(j)){
											found=false;
											currentTarget = j;
											break;
										}
									}
								}
							}
						}
						
					}
				}
				
				
				//отображение выбранной цели
				if(currentTarget==-10){
					signal_arrow_on_screen.Set_Train_to_Display (train.gameObject);
					pathanalizer.displaytarget_by_num_queue(-1,0, 1);

				}else if(targets[currentTarget].type!=10){ //vagos
					//если все (активные) участники задания соединены в состав:
					if(check_all_target_wagons_are_connected(-1)){
						if(targets[currentTarget].type!=1){
							//если это транзит - переходим на данном этапе к доставке
							currentTarget++; //т.к. до этого mark it, and then search ahead another 1st path where found = true; (though added with 1 by default)
						}
										
						if(targets[currentTarget].type==10){
							signal_arrow_on_screen.Set_Train_to_Display (null);
							pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,currentTarget,1);
						}else{
							pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,currentTarget,1);
							StartCoroutine("Check_Target_Pereodicaly");
							signal_arrow_on_screen.Set_Train_to_Display (null);
						}
					}else{ //set stay in point as target for free train
					
						set_target_to_freetrain();
						pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,currentTarget,1);
					}
					// Trains with door control open the task-type window right away.
					if (train.allow_door_open) {
						select_target_type_window();
					}
				}else if(targets[currentTarget].type==10){
							signal_arrow_on_screen.Set_Train_to_Display (null);
							pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,currentTarget,1);

				}

			}//что у нас за задание с мотовозом или передачей?
			
			// For a transfer task (type 8) whose first wagon has collided, the arrow tracks that
			// wagon. This is skipped while currentTarget is -10.
			if(currentTarget>=0 && targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].collided){//если задание передачи, но этот вагон разбит, им тоже надо поруководить
				signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
			}
		}
	}

    /// <summary>
    /// Projects a world point with maincamera and rejects it if it falls outside the pixel
    /// rectangle or lies behind the camera (negative z). The z test is needed because points behind
    /// the camera can still project inside the rectangle. Edges count as on screen, for example x
    /// equal to Screen.width.
    /// </summary>
    bool is_position_on_screen(Vector3 pos){

		pos = maincamera.WorldToScreenPoint (pos);

		if (pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height){
			return false;
		}

		if (pos.z < 0)
			return false;
		
		return true;
	}

	/// <summary>
	/// Mission 1 tutorial as steps 1 to 12, each guarded by start_state &lt;= n. Resuming from
	/// mission_help_state therefore skips finished steps and falls through all later ones. Each
	/// step stores its number before waiting, so a save taken mid-step resumes at that step. States
	/// below 0 or above 13 exit at once.
	/// </summary>
	IEnumerator mission_1_help(){
		StartCoroutine ("horn_help");
		// The scene must contain an object named "tupik"; its position is the reference point for
		// step 7.
		Transform blocker_to_check =GameObject.Find("tupik").GetComponent<Transform>();

		// One WaitForSeconds instance is reused for every 0.1 s poll below.
		WaitForSeconds check_period = new WaitForSeconds (0.1f);
		string buttonMessage="";

        yield return check_period;

        // A game loaded from save never shows the greeting.
        if (loadedFromSave)
            first_play = false;

		if (mission_help_state < 0 || mission_help_state > 13) {
			yield break;
		}

		int start_state = mission_help_state; //step to continue from

		if (start_state == 0) {
								if (first_play) {
										first_play = false;
										yield return new WaitForSeconds (1);

                                        // Waits while deltaTime is zero, which means game time is
                                        // not advancing yet, so the greeting does not appear
                                        // before play actually runs.
                                        while (Time.deltaTime == 0) //open the first mission after menu is truly loaded
                                        {
                                            yield return check_period;
                                        }
										ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["greeting"], 1, 3, true);
										yield return new WaitForSeconds (4.5f);
								}
		}

		if (start_state <= 1) {
					mission_help_state=1;//open_door
					
					// buttonMessage is kept for step 2, so the close-door hint also shows the C
					// key.
					buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «C»)";
					
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_opendoor"] + buttonMessage, 0, 3, true);
					StartCoroutine (Highlight_Button ("open_door"));
		}
		if (start_state <= 2) {
					mission_help_state=2;//close_door
					
					yield return new WaitForSeconds (3.1f);
					
					// currentTarget reaching 1 serves as the sign that the first door action is
					// done. The same pattern uses 2, 3 and 4 later.
					while (currentTarget < 1) {
						yield return check_period;
					}

					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_closedoor"] + buttonMessage, 0, 3, true);
					StartCoroutine (Highlight_Button ("open_door"));
		}
		if (start_state <= 3) {
					mission_help_state=3;//accelerate
					
					yield return new WaitForSeconds (4);
					
					buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «" + LocalDictionary.dictionary ["message_uparrow"] + "»)";
					
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_gotonextstation"] + buttonMessage, 0, 4, true);
					StartCoroutine (Highlight_Button ("accelerate"));
		}
		if (start_state <= 4) {
					mission_help_state=4;//stop
					
					yield return new WaitForSeconds (5);

					while (signal_arrow_on_screen.target_dist > 0.25f) {
						yield return check_period;
					}

					buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «" + LocalDictionary.dictionary ["message_downarrow"] + "»)";
					
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_stop"] + buttonMessage, 0, 3, true);
					StartCoroutine (Highlight_Button ("stop"));
		}
		if (start_state <= 5) {
					mission_help_state=5;//open_door
					
					// Waits until the train is stopped, on a station, and at the task's station
					// and path.
					while (train.speed != 0 || !pathanalizer.check_train_is_on_station (-1) || !pathanalizer.check_train_is_near_right_station (targets [currentTarget].station, targets [currentTarget].path)) {
						yield return check_period;
					}
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_opendoor"], 0, 3, true);
		}
		if (start_state <= 6) {
					mission_help_state=6;//close_door
					
					while (currentTarget < 2) {
						yield return check_period;
					}
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_closeandgotonext"], 0, 4, true);
		}
		if (start_state <= 7) {
					mission_help_state=7;//switch_switch
					

					// A squared distance of 35000 means within about 187 units of the blocker.
					while (Vector3.SqrMagnitude (train.averagePos - blocker_to_check.position) > 35000) {
						yield return check_period;
					}

					buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «Z»)";
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_switchswitch"] + buttonMessage, 0, 3, true);
					StartCoroutine (Highlight_Button ("switch_switch"));
		}
		if (start_state <= 8) {
					mission_help_state=8;//stopandopen
					
					yield return new WaitForSeconds (4);

					while (signal_arrow_on_screen.target_dist > 0.3f) {
						yield return check_period;
					}

					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_stopandopen"], 0, 3, true);
		}
		if (start_state <= 9) {
					mission_help_state=9;//close_door
					
					while (currentTarget < 3) {
						yield return check_period;
					}

					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_closeandgotonext"], 0, 4, true);
		}
		if (start_state <= 10) {
					mission_help_state=10;//stopandopen
					
					yield return new WaitForSeconds (4);

					while (signal_arrow_on_screen.target_dist > 0.3f) {
						yield return check_period;
					}

					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_stopandopen"], 0, 3, true);
		}
		if (start_state <= 11) {
					mission_help_state=11;//close_door
					
					while (currentTarget < 4) {
						yield return check_period;
					}
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_closeandgotonext"], 0, 4, true);
		}
		if (start_state <= 12) {
					mission_help_state=12;//stopandopen
					
					yield return new WaitForSeconds (4);

					while (signal_arrow_on_screen.target_dist > 0.3f) {
						yield return check_period;
					}
					ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_stopandopen"], 0, 3, true);
		}
					// 13 marks completion. A later run with state 13 passes the range check, skips
					// every step and writes 13 again.
					mission_help_state=13;

	}


	/// <summary>
	/// Mission 2 shows one hint, sets use_map_showed, and hands over to mission_auto_help.
	/// </summary>
	IEnumerator mission_2_help(){
		StartCoroutine("horn_help");
		
		yield return new WaitForSeconds(1);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usehighlightedstation"], 0, 4, true);
		use_map_showed = true;
		StartCoroutine("mission_auto_help");

	}





	/// <summary>
	/// Mission 3 tutorial as a linear sequence with no stored step, so a restart begins again from
	/// the first hint.
	/// </summary>
	IEnumerator mission_3_help(){
		StartCoroutine("horn_help");

		WaitForSeconds check_period = new WaitForSeconds (0.1f);

		string buttonMessage="";

		yield return new WaitForSeconds(0.5f);
		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «X»)";
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_reversetrain"] + buttonMessage, 0, 4, true);
		StartCoroutine (Highlight_Button ("reverse"));
		yield return new WaitForSeconds(4.1f);
		while (train.reversed == false) {
			yield return check_period;
		}
		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «" + LocalDictionary.dictionary ["message_uparrow"] + "»)";

		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_gototargetwagons"] +buttonMessage , 0, 4, true);
		StartCoroutine(Highlight_Button("accelerate"));
		yield return new WaitForSeconds(7);
		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «B»)";

		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_usemap"] + buttonMessage, 0, 7, true);

		StartCoroutine(Highlight_Button("map"));
		yield return new WaitForSeconds(9);


		while (signal_arrow_on_screen.target_dist > 0.55f) {
			yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypathnearwagons"], 0, 3, true);

		yield return new WaitForSeconds(4);

		while(train.station_number_cur != 10 || train.station_path_number_cur != 7){ //текущий путь поезда не равен целевому пути вагонов
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_pushwagonsandstop"], 0, 5, true);
		yield return new WaitForSeconds(5);
		
		// Polls until the train is in a position to couple, then prompts for the connect key.
		while (train.connect_possibility_check () == false) {
			yield return check_period;
		}

		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «A»)";
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_connectwagons"] + buttonMessage, 0, 4, true);
		StartCoroutine (Highlight_Button ("connect"));
		
		yield return new WaitForSeconds(4.1f);
		while (train.connect_status == false) {
			yield return check_period;
		}
		

		// The reverse prompt appears only if the train is still reversed. In both cases the loop
		// after it waits until the train is no longer reversed.
		if (train.reversed == true) {
			buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «X»)";
			ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_reversetrain"] + buttonMessage, 0, 4, true);
			StartCoroutine (Highlight_Button ("reverse"));
			
			yield return new WaitForSeconds(5.1f);
		}		
		
		while (train.reversed == true) {
			yield return check_period;
		}

		yield return new WaitForSeconds(1);

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5, true);
		StartCoroutine(Highlight_Button("target"));
		yield return new WaitForSeconds(10);

		while (signal_arrow_on_screen.target_dist > 0.55f) {
			yield return check_period;
		}
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypath"], 0, 3, true);
		
		
		yield return new WaitForSeconds(4);
		
		// Waits until the train's current station and path equal those of the current task.
		while(targets[currentTarget].station != train.station_number_cur || targets[currentTarget].path != train.station_path_number_cur){ //текущий путь поезда не равен целевому пути
			yield return check_period;
		}
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopsiding"], 0, 3, true);
		yield return new WaitForSeconds(3);
		
		while (train.speed != 0 || !pathanalizer.check_train_is_on_station (-1) || !pathanalizer.check_train_is_near_right_station (targets [currentTarget].station, targets [currentTarget].path)) {
			yield return check_period;
		}

		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «Q»)";
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"] + buttonMessage, 0, 3, true);
		StartCoroutine(Highlight_Button("disconnect"));

	}

	/// <summary>
	/// On first play, slows the dummy train for the difficulty: 0 lowers speed_max_cur and
	/// speed_max by 12, 1 lowers them by 6, others leave them unchanged. Example: speed_max 60 on
	/// difficulty 0 becomes 48. Clearing first_play applies the reduction only once.
	/// </summary>
	IEnumerator mission_4_help(){
		if (first_play) {
			first_play = false;
			
			showDummyTrainOnMap = true;
			// Each line looks up "D_r200red_v4_s4" again; that object with a DummyTrain must exist
			// in the scene.
			DummyTrainToShowOnMap = GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ();
			switch (difficulty) {
				
				
				case 0://если лёгкий
					GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max_cur = GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max_cur - 12; 
					GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max = GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max - 12; 
					break;
				case 1://если средний
					GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max_cur = GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max_cur - 6; 
					GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max = GameObject.Find ("D_r200red_v4_s4").GetComponent<DummyTrain> ().speed_max - 6; 
					break;
				default:
					break;

			
			}
		}
		
		StartCoroutine ("horn_help");

		WaitForSeconds check_period = new WaitForSeconds (0.1f);

		// Two polls give a delay of about 0.2 s before the first hint.
		yield return check_period;
		yield return check_period;
		
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_makepassengerload"], 0, 4, true);

		while (currentTarget < 2) {
			yield return check_period;
		}
		
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_closeandfullgo"], 0, 4, true);

	}


	/// <summary>
	/// Mission 5 tutorial: approach a fixed map point, couple to the task's FreeTrain, tow it to
	/// repair, then repeat the coupling for the second task.
	/// </summary>
	IEnumerator mission_5_help(){
		StartCoroutine ("horn_help");
		string buttonMessage="";

		WaitForSeconds check_period = new WaitForSeconds (0.1f);
		
		Vector3 pos = new Vector3 (188, 0, -3673);//через мосты

		
		yield return check_period;
		yield return check_period;
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_goforwardtobridge"], 0, 4, true);


		// A squared distance of 100000 means within about 316 units of pos.
		while (Vector3.SqrMagnitude (train.averagePos - pos) > 100000) {
			yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_takeoncoming"], 0, 4, true);

		while (signal_arrow_on_screen.target_dist > 0.3f) {
			yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_connecttrain"], 0, 4, true);

		
		// Progress requires coupling to the FreeTrain of the current task, so coupling to any
		// other train does not advance the hints.
		while (train.connect_status == false || train.freetrain != targets [currentTarget].gameobject.GetComponent<FreeTrain> ()) {
			yield return check_period;
		}
		
		
		// Unlike mission 3, the reverse prompt appears when the train is not reversed, and there
		// is no wait for the reversal.
		if (train.reversed == false) {
			ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_reversetrain"], 0, 4, true);
			yield return new WaitForSeconds(5);
		}
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_movetorepair"], 0, 4, true);
		yield return new WaitForSeconds(15);
		
		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «B»)";
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + buttonMessage, 0, 5, true);
		yield return new WaitForSeconds(6);

		// currentTarget reaching 2 marks the first tow as delivered.
		while (currentTarget < 2) {
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_returnaccident"], 0, 5, true);
		yield return new WaitForSeconds(6);

		while (signal_arrow_on_screen.target_dist > 0.2f) {
			yield return check_period;
		}
		
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_connecttrain"], 0, 4, true);
		
		
		while (train.connect_status == false || train.freetrain != targets [currentTarget].gameobject.GetComponent<FreeTrain> ()) {
			yield return check_period;
		}
		
		
		if (train.reversed == false) {
			ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary ["message_reversetrain"], 0, 4, true);
			yield return new WaitForSeconds(5);
		}
		ScreenMessages.SM.AddScreenMessage (LocalDictionary.dictionary["message_movetorepair"], 0, 4, true);
		yield return new WaitForSeconds(5);
		
		
		buttonMessage = " (" + LocalDictionary.dictionary ["message_press"] + " «B»)";
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + buttonMessage, 0, 5, true);

	

	}

}
