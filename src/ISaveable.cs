/*
 * Save contract: an implementer supplies its DataDefinition ID and copies its state into and out
 * of a shared Data object.
 */
using UnityEngine;

public interface ISaveable
{
    DataDefinition GetDataID();  
    void GetSaveData(Data data);
    void LoadData(Data data);

    //实现了ISaveable接口的类会自动获得两个方法并注册ISaveable接口
    public void RegisterSaveData()  
    {
        DataManager.instance.RegisterSaveData(this);
    }

    public void UnRegisterSaveData()
    {
        DataManager.instance.UnRegisterSaveData(this);
    }

}
