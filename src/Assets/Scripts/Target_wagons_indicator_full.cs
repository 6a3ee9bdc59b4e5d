using UnityEngine;

public class Target_wagons_indicator_full : MonoBehaviour
{
    private Transform[] indicators;
    static int color_id;
    int Max_wagon_count = 60;
    byte indicator_type = 0;            //0 - показывать этот индикатор так же, как на 2-4 уровнях; 1 - вагоны, на которые переписывается перепись, 2 - вагон, от которого идёт ЗП
    bool active = false;
    float max_alpha = 100f / 255f;              //максимальная прозрачность наиболее прозрачного цвета
    Renderer rend;                              //рендерер для цвета
    Color color = new Color(1, 90f/255, 0);     //оранжевый цвет
    int last_count;                             //последнее показанное количество вагонов
    int last_target = -1;
    FreeTrain show_freetain;
    bool first_freetrain_set;

    float appear;
    private void Awake()
    {
        Max_wagon_count = DataSettings.DS.Max_wagon_count;
        indicators = new Transform[Max_wagon_count];
        rend = GetComponentInChildren<Renderer>();
        color_id = Shader.PropertyToID("_TintColor");

        indicators[0] = transform.Find("wagons_indicator").transform;
        for (int i = 1; i < indicators.Length; i++)
        {
            indicators[i] = Instantiate(indicators[0].gameObject).transform;
            indicators[i].parent = transform;
            indicators[i].transform.position = Vector3.zero;
            indicators[i].name = indicators[i].name + i.ToString();
        }

        active = false;
    }

    //костыль, но без него страшные ошибки
    public  void ReParent() 
    {
        for (int i = 0; i < indicators.Length; i++)
        {
            indicators[i].parent = transform;
            indicators[i].transform.position = Vector3.zero;
        }
    }

    //задать индикаторы
    public  void Set_wagons_indicator_full(int target_num, byte type)
    {
        //если сейчас таргет - тупик, то скрываем индикаторы, на всякие случаи
        if (controls.CTRL.targets[target_num].wagons_tc == null)
        {
            Hide_wagons_indicator_full();
            return;
        }

        train_wagon_count_last = controls.CTRL.train.Real_wagon_count;
        first_freetrain_set = false;

        //показывать для подсвеченного вагона не нужно, ТАКОЙ подсвеченный найден _без_ задней ЗП
        //второй вариант (true при !first_freetrain_set) - тот, который с задней зп - подсвечивается только тот, у которого сцепка в ту же сторону идёт
        //ЭТО НУЖНО, иначе весьма маноэвренные ситуации не работают
        //(нормально) обрабатывается сложная ситуация, когда поезд частично с ЗП едет, из под него вагоны перепишут, а потом вернут: или удалится заднее ЗП, или добавится для нужных вагонов. Правда, при этом индикаторы постоянно переставляются; с первым однозначно так, со вторым, надеюсь, не так (индикаторы остаются неподвижны)
        bool show_for_freetrain = controls.CTRL.targets[target_num].path == 1000;

        //показ вагонов, от которых будут переписаны зп
        if (show_for_freetrain && controls.CTRL.train.connect_status && controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft.enabled)
        {
            if (controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft.wagon_tc[0].ft == controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft)
            {
                first_freetrain_set = true;
                show_freetain = controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft;
            }
            else
            {
                show_for_freetrain = false;
            }
        }

        indicator_type = type;

        //0 - показывать этот индикатор так же, как на 2-4 уровнях; 1 - вагоны, на которые переписывается перепись, 2 - вагон, от которого идёт ЗП
        if (controls.CTRL.targets[target_num].wagonForFreetrainReference != -1)
        {
            indicator_type = 2;
        }

        //если уже есть какие-то показанные вагоны, надо их скрыть
        if (active)
            for (int i = controls.CTRL.targets[target_num].wagons_tc.Length; i < last_count; i++) indicators[i].gameObject.SetActive(false);

        switch (indicator_type)
        {
            case 0:
                gameObject.SetActive(true);
                //задаём цвет индикатора
                color.a = 0;
                rend.sharedMaterial.SetColor(color_id, color);
                //перебираем и ставим каждый индикатор по вагонам
                for (int i = 0; i < controls.CTRL.targets[target_num].wagons_tc.Length; i++)
                {
                    //то есть как всегда, и сзп для этого вагона не включено показываем что можно показывать
                    if (controls.CTRL.targets[target_num].wagons_tc[i].collision_type == (byte) CollisionTypes.CollisionOccupied)
                    {
                        if (show_for_freetrain)
                        { //задняя ЗП -- определяем, нужно ли показывать эту стрелку
                            if (!first_freetrain_set)
                            {//вагонов с ненулевым фрейнтрейном на этом таргете раньше не было -- присваиваем переменные и родительский элемент для индикатора
                                first_freetrain_set = true;
                                show_freetain = controls.CTRL.targets[target_num].wagons_tc[i].ft;
                                indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                                indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                                indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                                indicators[i].localRotation = Quaternion.identity;
                                indicators[i].gameObject.SetActive(true);
                            }
                            else if (show_freetain == controls.CTRL.targets[target_num].wagons_tc[i].ft)
                            { //такие вагоны уже есть, и ft вагона совпадает с уже установленным ft - устанавливаем стрелку
                                indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                                indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                                indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                                indicators[i].localRotation = Quaternion.identity;
                                indicators[i].gameObject.SetActive(true);
                            }
                            else //вагоны, от которых может идти ЗП уже установлены, но ft вагона не совпадает с уже установленным ft - не показываем этот индикатор
                            {
                                indicators[i].gameObject.SetActive(false);
                            }
                        }
                        else
                        { //передняя ЗП (или её нет) -- показываем стрелку в любом случае
                            indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                            indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                            indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                            indicators[i].localRotation = Quaternion.identity;
                            indicators[i].gameObject.SetActive(true);
                        }
                    }
                        //для вагонов, через которые зп идёт
                    else if (controls.CTRL.targets[target_num].wagons_tc[i].collision_type == (byte) CollisionTypes.CollisionUnion)
                    {
                        indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                        indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                        indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                        indicators[i].localRotation = Quaternion.identity;
                        indicators[i].gameObject.SetActive(true);
                    }
                    else //стоящие не так, как на таргете, скрываем
                        indicators[i].gameObject.SetActive(false);
                }
                break;
            case 1:
                gameObject.SetActive(true);
                color.a = 0;
                rend.sharedMaterial.SetColor(color_id, color);
                for (int i = 0; i < controls.CTRL.targets[target_num].wagons_tc.Length; i++)
                {
                    //ставим (перепись так) каждый индикатор по вагонам
                    indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                    indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                    indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                    indicators[i].localRotation = Quaternion.identity;
                    indicators[i].gameObject.SetActive(true);
                }
                break;
            case 2:
                gameObject.SetActive(true);
                color.a = 0;
                rend.sharedMaterial.SetColor(color_id, color);
                for (int i = 0; i < controls.CTRL.targets[target_num].wagons_tc.Length; i++)
                {
                    //ставим только один индикатор с вагона-источника ЗП
                    if (controls.CTRL.targets[target_num].wagons_tc[i].ftcur == controls.CTRL.targets[target_num].wagons_tc[controls.CTRL.targets[target_num].wagonForFreetrainReference].ftcur)
                    {
                        indicators[i].parent = controls.CTRL.targets[target_num].wagons_tc[i].transform;
                        indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[target_num].wagons_tc[i].first_axis + controls.CTRL.targets[target_num].wagons_tc[i].second_axis + controls.CTRL.targets[target_num].wagons_tc[i].third_axis + 0.4f);
                        indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[target_num].wagons_tc[i].second_axis * 0.5f);
                        indicators[i].localRotation = Quaternion.identity;
                        indicators[i].gameObject.SetActive(true);
                    }
                    else
                        indicators[i].gameObject.SetActive(false);
                }
                break;
        }
        last_target = target_num;
        appear = -1;
        last_count = controls.CTRL.targets[target_num].wagons_tc.Length;

        active = true;
    }

    int train_wagon_count_last = -1;
    
    //вызывать при монтировании поезда -- её нужно, чтобы добавлять вагоны в индикаторы при соединении поезда, иначе индикатор смещается
    public  void Re_set_wagons_indicator_full_after_connect()
    {
        if (!active) return;

        if (train_wagon_count_last == controls.CTRL.train.Real_wagon_count) return;
        train_wagon_count_last = controls.CTRL.train.Real_wagon_count;
        first_freetrain_set = false;

        //показывать для подсвеченного вагона не нужно, ТАКОЙ подсвеченный найден _без_ задней ЗП
        //второй вариант (true при !first_freetrain_set) - тот, который с задней зп - подсвечивается только тот, у которого сцепка в ту же сторону идёт
        //ЭТО НУЖНО, иначе весьма маноэвренные ситуации не работают
        //(нормально) обрабатывается сложная ситуация, когда поезд частично с ЗП едет, из под него вагоны перепишут, а потом вернут: или удалится заднее ЗП, или добавится для нужных вагонов. Правда, при этом индикаторы постоянно переставляются; с первым однозначно так, со вторым, надеюсь, не так (индикаторы остаются неподвижны)
        bool show_for_freetrain = controls.CTRL.targets[last_target].path == 1000;

        //показ вагонов, от которых будут переписаны зп
        if (show_for_freetrain && controls.CTRL.train.connect_status && controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft.enabled)
        {
            if (controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft.wagon_tc[0].ft == controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft)
            {
                first_freetrain_set = true;
                show_freetain = controls.CTRL.train.wagon_tc[controls.CTRL.train.index_for_target].ft;
            }
            else
            {
                show_for_freetrain = false;
            }
        }
        
        //0 - показывать этот индикатор так же, как на 2-4 уровнях; 1 - вагоны, на которые переписывается перепись, 2 - вагон, от которого идёт ЗП
        if (indicator_type == 0)
        {//перебираем и ставим каждый индикатор по вагонам
            for (int i = 0; i < controls.CTRL.targets[last_target].wagons_tc.Length; i++)
            {
                //то есть как всегда, и сзп для этого вагона не включено показываем что можно показывать
                if (controls.CTRL.targets[last_target].wagons_tc[i].collision_type == (byte) CollisionTypes.CollisionOccupied)
                {
                    if (show_for_freetrain)
                    { //задняя ЗП -- определяем, нужно ли показывать эту стрелку
                        if (!first_freetrain_set)
                        {//вагонов с ненулевым фрейнтрейном на этом таргете раньше не было -- присваиваем переменные и родительский элемент для индикатора
                            first_freetrain_set = true;
                            show_freetain = controls.CTRL.targets[last_target].wagons_tc[i].ft;
                            indicators[i].parent = controls.CTRL.targets[last_target].wagons_tc[i].transform;
                            indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[last_target].wagons_tc[i].first_axis + controls.CTRL.targets[last_target].wagons_tc[i].second_axis + controls.CTRL.targets[last_target].wagons_tc[i].third_axis + 0.4f);
                            indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[last_target].wagons_tc[i].second_axis * 0.5f);
                            indicators[i].localRotation = Quaternion.identity;
                            indicators[i].gameObject.SetActive(true);
                        }
                        else if (show_freetain == controls.CTRL.targets[last_target].wagons_tc[i].ft)
                        { //такие вагоны уже есть, и ft вагона совпадает с уже установленным ft - устанавливаем стрелку
                            indicators[i].parent = controls.CTRL.targets[last_target].wagons_tc[i].transform;
                            indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[last_target].wagons_tc[i].first_axis + controls.CTRL.targets[last_target].wagons_tc[i].second_axis + controls.CTRL.targets[last_target].wagons_tc[i].third_axis + 0.4f);
                            indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[last_target].wagons_tc[i].second_axis * 0.5f);
                            indicators[i].localRotation = Quaternion.identity;
                            indicators[i].gameObject.SetActive(true);
                        }
                        else //вагоны, от которых может идти ЗП уже установлены, но ft вагона не совпадает с уже установленным ft - не показываем этот индикатор
                        {
                            indicators[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    { //передняя ЗП (или её нет) -- показываем стрелку в любом случае
                        indicators[i].parent = controls.CTRL.targets[last_target].wagons_tc[i].transform;
                        indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[last_target].wagons_tc[i].first_axis + controls.CTRL.targets[last_target].wagons_tc[i].second_axis + controls.CTRL.targets[last_target].wagons_tc[i].third_axis + 0.4f);
                        indicators[i].localPosition = new Vector3(0, 3f, controls.CTRL.targets[last_target].wagons_tc[i].second_axis * 0.5f);
                        indicators[i].localRotation = Quaternion.identity;
                        indicators[i].gameObject.SetActive(true);
                    }
                }
                //для вагонов, через которые зп идёт
                else if (controls.CTRL.targets[last_target].wagons_tc[i].collision_type == (byte) CollisionTypes.CollisionUnion)
                {
                    indicators[i].parent = controls.CTRL.targets[last_target].wagons_tc[i].transform;
                    indicators[i].localScale = new Vector3(4.4f, 1, controls.CTRL.targets[last_target].wagons_tc[i].first_axis + controls.CTRL.targets[last_target].wagons_tc[i].second_axis + controls.CTRL.targets[last_target].wagons_tc[i].third_axis + 0.4f);
                    indicators[i].localPosition = new Vector3(0, 3.8f, controls.CTRL.targets[last_target].wagons_tc[i].second_axis * 0.5f);
                    indicators[i].localRotation = Quaternion.identity;
                    indicators[i].gameObject.SetActive(true);
                }
                else //кроме этого (стоящие не так, как на таргете), скрываем
                    indicators[i].gameObject.SetActive(false);
            }
        }
    }
    
    //при старте системы скрывает все индикаторы без лишних проверок
    public  void Hide_wagons_indicator_full_at_Start() 
    {
        for (int i = 0; i < Max_wagon_count; i++)
            indicators[i].gameObject.SetActive(false);
        last_target = -1;
        last_count = 0;

        gameObject.SetActive(false);
        active = false;
    }

    //скрывает только показанные индикаторы
    public  void Hide_wagons_indicator_full() 
    {
        if (active)
        {
            for (int i = 0; i < last_count; i++)
                indicators[i].gameObject.SetActive(false);
            last_target = -1;
            last_count = 0;

            gameObject.SetActive(false);
            active = false;
        }
    }

    void Update()
    {
        appear += Time.deltaTime; //время горения от прихода, считается всегда
        
        //0 - показывать этот индикатор так же, как на 2-4 уровнях; 1 - вагоны, на которые переписывается перепись, 2 - вагон, от которого идёт ЗП
        if (indicator_type == 0)
        {
            color.a = (max_alpha *
                controls.CTRL.top_interface.alpha * controls.CTRL.timer % 1) * //горит постоянно и стройно
                Mathf.Clamp01(appear);
            
            rend.sharedMaterial.SetColor(color_id, color);
        }
        else
        {
            //при малом расстоянии и медленной скорости плавно гаснет, как сигнал
            if (controls.CTRL.signal_arrow_on_screen.target_dist < 1.5f && controls.CTRL.train.speed < 40)
            {
                color.a = Mathf.Lerp(
                    (max_alpha * 
                    controls.CTRL.top_interface.alpha * controls.CTRL.timer % 1) * //горит постоянно и стройно
                    Mathf.Clamp01(appear),
                    0, controls.CTRL.train.speed * 0.025f);
                rend.sharedMaterial.SetColor(color_id, color);
            }
            else
            {
                appear = -1;

                color.a = 0;
                rend.sharedMaterial.SetColor(color_id, color);
            }
        }
    }
}
