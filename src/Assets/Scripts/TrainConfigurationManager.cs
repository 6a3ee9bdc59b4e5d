using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;
using System.Globalization;
using UnityEngine.UI;
/// <summary>
/// Loads every train configuration once in Awake and finds the configuration that a free train's
/// wagons match.
/// </summary>
public class TrainConfigurationManager : MonoBehaviour
{

    public List<TrainConfiguration> trainConfigurations;

    private void Awake()
    {
        trainConfigurations = new List<TrainConfiguration>();

        // Each record is two lines: a header of 16 or 17 colon-separated fields, then the
        // colon-separated wagon types. A missing resource leaves this null and Awake throws.
        TextAsset trainConfigurationText = (TextAsset)Resources.Load("configurations", typeof(TextAsset));

        Stream trainConfigurationStream = new MemoryStream(Encoding.UTF8.GetBytes(trainConfigurationText.text));
        StreamReader trainConfigReader = new StreamReader(trainConfigurationStream);

        int type;
        string[] args;
        byte electricity_type;
        float maxSpeed;
        float min_derail_accel;
        float max_derail_accel;
        float engine_force;
        float friction_force_at_max_speed;
        float brake_force;
        float koef_air_resistance;
        float koef_friction;
        float fuel_start;
        string engine_sound;
        string svistok_sound;
        string tifon_sound;
        float enginePitchMin;
        float enginePitchMax;
        char[] charss = { ':' };
        int[] wag;
        int numberOfTrains;

        string line = trainConfigReader.ReadLine();
        while (line != null)
        {
            args = line.Split(charss);
            type = int.Parse(args[0]);
            // The byte cast keeps only the low 8 bits of the parsed value.
            electricity_type = (byte)int.Parse(args[1]);

            // InvariantCulture makes '.' the decimal separator on every device locale.
            maxSpeed = float.Parse(args[2], CultureInfo.InvariantCulture);

            min_derail_accel = float.Parse(args[3], CultureInfo.InvariantCulture);
            max_derail_accel = float.Parse(args[4], CultureInfo.InvariantCulture);

            engine_force = float.Parse(args[5], CultureInfo.InvariantCulture);
            friction_force_at_max_speed = float.Parse(args[6], CultureInfo.InvariantCulture);
            brake_force = float.Parse(args[7], CultureInfo.InvariantCulture);

            koef_air_resistance = float.Parse(args[8], CultureInfo.InvariantCulture);
            koef_friction = float.Parse(args[9], CultureInfo.InvariantCulture);

            fuel_start = float.Parse(args[10], CultureInfo.InvariantCulture);
            engine_sound = args[11];
            svistok_sound = args[12];
            tifon_sound = args[13];
            enginePitchMin = float.Parse(args[14], CultureInfo.InvariantCulture);
            enginePitchMax = float.Parse(args[15], CultureInfo.InvariantCulture);
            // The 17th field is optional; without it the block appears once.
            numberOfTrains = args.Length > 16 ? int.Parse(args[16]) : 1;

            line = trainConfigReader.ReadLine();
            // Every header line must be followed by a wagon line, or Split runs on a null line and
            // throws.
            args = line.Split(charss);
            wag = new int[args.Length];
            for (int i = 0; i < args.Length; i++)
            { 
                // Wagon types may be negative; the sign is compared with the wagon's facing in
                // IsConfigurationAvailable.
                wag[i] = int.Parse(args[i]);
            }
            
            trainConfigurations.Add(new TrainConfiguration(type, 
                electricity_type, 
                maxSpeed, 
                min_derail_accel, 
                max_derail_accel, 
                engine_force, 
                friction_force_at_max_speed, 
                brake_force, 
                koef_air_resistance,
                koef_friction,
                fuel_start,
                engine_sound,
                svistok_sound,
                tifon_sound,
                enginePitchMin,
                enginePitchMax,
                numberOfTrains,
                wag
                
                ));

            line = trainConfigReader.ReadLine();
        }

        trainConfigurationStream.Dispose();
        trainConfigReader.Close();
    }
    /// <summary>
    /// Returns the index of the first configuration that matches the free train in type, wagon
    /// count and wagon order, in either direction per block, or -1.
    /// </summary>
    public int IsConfigurationAvailable(FreeTrain ft)
    {
        for (int i = 0; i < trainConfigurations.Count; i++)
        {
            // The lengths must agree exactly: wagonsType of length 3 with numberOfTrains 2 needs 6
            // real wagons.
            if (trainConfigurations[i].trainType == ft.wagon_tc[0].trainType &&
                trainConfigurations[i].wagonsType.Length * trainConfigurations[i].numberOfTrains == ft.Real_wagon_count)
            {
                // Both counters run across all blocks, which is why the per-wagon check below adds
                // start.
                int count = 0;
                int revCount = 0;
                int start;
                for (int c = 0; c < trainConfigurations[i].numberOfTrains; c++)
                {
                    start = trainConfigurations[i].wagonsType.Length * c;
                    for (int j = 0; j < trainConfigurations[i].wagonsType.Length; j++)
                    {
                        // A wagon of another train type, or one that needs a station, ends the
                        // block short, so this configuration fails.
                        if (ft.wagon_tc[j + start].trainType != ft.wagon_tc[0].trainType ||
                            ft.wagon_tc[j + start].need_to_station)
                            break;

                        // Bidirectional wagons are compared by absolute value, so their facing is
                        // ignored.
                        if (ft.wagon_tc[j + start].bidirectional)
                        {
                            if (Mathf.Abs(ft.wagon_tc[j + start].wagonType) == Mathf.Abs(trainConfigurations[i].wagonsType[j]))
                                count++;

                            if (Mathf.Abs(ft.wagon_tc[j + start].wagonType) == 
                                Mathf.Abs(trainConfigurations[i].wagonsType[trainConfigurations[i].wagonsType.Length - j - 1]))
                                revCount++;
                        }
                        else
                        {
                            // A signed type times reversed_int gives the facing. With config
                            // {5,-7}, the reverse match wants 7 then -5.
                            if (ft.wagon_tc[j + start].wagonType * ft.wagon_tc[j + start].reversed_int == trainConfigurations[i].wagonsType[j])
                                count++;

                            if (ft.wagon_tc[j + start].wagonType * ft.wagon_tc[j + start].reversed_int ==
                                -trainConfigurations[i].wagonsType[trainConfigurations[i].wagonsType.Length - j - 1])
                                revCount++;
                        }

                        // Stop once neither direction has matched every wagon seen so far.
                        if (count < j + 1 + start && revCount < j + 1 + start)
                            break;
                    }

                    // Both counters carry the better direction forward, so each block may match
                    // forward or reversed on its own.
                    if (count > revCount)
                        revCount = count;
                    else
                        count = revCount;
                }
                // Only a match of every wagon in every block counts.
                if (count == trainConfigurations[i].wagonsType.Length* trainConfigurations[i].numberOfTrains)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Copies configuration configNum onto the main train, resets its run state and reinitialises
    /// it.
    /// </summary>
    public void SetMainTrainParams(int configNum, int trainType, MainTrain mt)
    {
        mt.is_electric = trainConfigurations[configNum].is_electric;    
        mt.electricity_type = trainConfigurations[configNum].electricity_type;        
        mt.max_speed = trainConfigurations[configNum].max_speed;    
        mt.min_derail_accel = trainConfigurations[configNum].min_derail_accel;
        mt.max_derail_accel = trainConfigurations[configNum].max_derail_accel;
        mt.engine_force = trainConfigurations[configNum].engine_force; 
        mt.friction_force_at_max_speed = trainConfigurations[configNum].friction_force_at_max_speed; 
        mt.brake_force = trainConfigurations[configNum].brake_force;    
        mt.koef_air_resistance = trainConfigurations[configNum].koef_air_resistance;   
        mt.koef_friction = trainConfigurations[configNum].koef_friction;              
        mt.fuel_start = trainConfigurations[configNum].fuel_start;                 
        mt.engine_sound = trainConfigurations[configNum].engine_sound;
        mt.svistok_sound = trainConfigurations[configNum].svistok_sound;
        mt.tifon_sound = trainConfigurations[configNum].tifon_sound;
        mt.enginePitchMin = trainConfigurations[configNum].enginePitchMin;
        mt.enginePitchMax = trainConfigurations[configNum].enginePitchMax;

        mt.train_disabled = mt.train_collided = false;
        // Fuel starts at the configured start value, and engine force starts at zero.
        mt.fuel = trainConfigurations[configNum].fuel_start;
        mt.engine_force_cur = 0;
        // Train types below 100 are locomotives that may connect; 100 and above are neither.
        mt.is_locomotive = ((trainType < 100) ? true : false);
        mt.allow_connection = ((trainType < 100) ? true : false);

        mt.InitToAnotherTrain(true);
        mt.freetrainMirror.InitToAnotherTrain();
        AudioManager.AM.SetAddedMaintrainSounds(mt);
    }
}
