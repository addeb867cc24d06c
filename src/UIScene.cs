/*
 * Runs the start screen. Through an HTTP service it loads the lab parameters, then one material
 * database per lab machine, into the shared data container. It switches to the game scene once
 * loading is complete and the player has pressed start. A failed or empty load is replaced with
 * defaults, so each machine still counts toward completion. checkLoaded runs after every load and
 * on start, and only the loaded setter changes the scene.
 */
using Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class UIScene : MonoBehaviour
{
    public HTTPService service;
    public DataContainer dataContainer;
    public AttemptLayout attemptLayout;

    private bool starting = false;

    public Lab labParam
    {
        get { return dataContainer.labParam; }
        set { dataContainer.labParam = value; }
    }

    bool loaded
    {
        set
        {
            // The scene changes here only if start was already requested; otherwise only the flag
            // is set, and a later startGame completes the change.
            if(starting)
            {
                start();
            }
            dataContainer.loaded = true;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        service = this.gameObject.AddComponent<HTTPService>();
        dataContainer = DataContainer.get();
        // Random.Range with int bounds excludes the maximum, so the id lies between 1000000 and
        // 9999998.
        dataContainer.chapterID = Random.Range(1000000, 9999999);

        loadFirstData();
    }

    void loadFirstData()
    {
        service.loadLabVar(
            0, 
            (labVar) =>{ 
                onLabVarLoad(labVar);
                // In both branches, material loading waits for the lab parameters, because its
                // loop needs lab_machine_num.
                loadOtherData();
            }, 
            () => { 
                onLabVarFail();
                loadOtherData();
            }
        );
    }

    void loadOtherData()
    {
        for(int i = 0; i < labParam.lab_machine_num; ++i)
        {
            service.loadShowMaterial(0, 
                i, 
                onMaterialLoad,
                onMaterialFail
            );
        }
    }

    void checkLoaded()
    {
        // Complete only when lab parameters exist and the database count equals the machine count;
        // with 3 machines, the third stored database triggers it.
        if(labParam != null && dataContainer.materialDatabases != null && dataContainer.materialDatabases.Count == dataContainer.labParam.lab_machine_num)
        {
            loaded = true;
            starting = false;
        }
    }

    void onMaterialLoad(int labID, MaterialDatabase m)
    {
        // A null or empty result gets the same fallback as a failed request, so that machine still
        // counts toward loading.
        if(m == null || m.labMaterials.Length == 0)
        {
            onMaterialFail(labID);
            return;
        }

        dataContainer.addMaterialParam(labID, m);
        checkLoaded();
    }

    void onMaterialFail(int labID)
    {
        MaterialDatabase m = new MaterialDatabase();
        // The placeholder gets one entry per lab machine, each carrying only a machine id.
        m.failTest(labParam.lab_machine_num);
        dataContainer.addMaterialParam(labID, m);
        checkLoaded();
    }

    void onLabVarLoad(Lab lab)
    {
        labParam = lab;
        checkLoaded();
    }

    void onLabVarFail()
    {
        labParam = new Data.Lab();
        checkLoaded();
    }

    public void startGame()
    {
        starting = true;
        checkLoaded();
        // starting is still true only when loading has not finished, so the wait tip is shown.
        if(starting)
        {
            attemptLayout.startTipDialog("请等待加载数据");
        }
    }

    void start()
    {
        SceneManager.LoadScene(1);
    }

    public void exit()
    {
        Application.Quit();
    }
    
    public void help()
    {
        attemptLayout.startTipDialog("请等待加载数据");
    }
}
