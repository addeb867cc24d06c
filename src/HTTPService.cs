/*
 * Wraps the lab server API in coroutine requests. Each API method fills a PostData subclass, adds
 * chapter and material database ids from the DataContainer singleton where needed, and posts it as
 * JSON to the base URL plus a route. The reply is parsed into a message type for the callback.
 * POST replies are accepted only from a server whose certificate hash matches a pinned value.
 * Every request runs through StartCoroutine, so the component's GameObject must be active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using LitJson;
using Core.Internal;
using System;
using Data;
using Core.Data.Loaders;
using Core;

/// <summary>
/// Used by PostRequest to pin the server certificate.
/// </summary>
public class WebRequestCert : CertificateHandler
{
    /// <summary>
    /// The expected hash comes from an environment variable when it is set, and from a built-in
    /// constant otherwise.
    /// </summary>
    static string pinnedCertificateSha256 { get { return Environment.GetEnvironmentVariable("LAB_SERVER_SHA256") ?? "SERVER_CERTIFICATE_SHA256"; } }

    protected override bool ValidateCertificate(byte[] certificateData)
    {
        if (certificateData == null)
            return false;

        using (var sha = SHA256.Create())
        {
            // BitConverter writes uppercase hex with dashes, which are removed; bytes AB 01 become
            // "AB-01" and then "AB01".
            var hash = BitConverter.ToString(sha.ComputeHash(certificateData)).Replace("-", "");

            // Case is ignored, so a lowercase pinned hash also matches.
            return string.Equals(hash, pinnedCertificateSha256, StringComparison.OrdinalIgnoreCase);
        }
    }
}

public class HTTPService : MonoBehaviour
{
    //POST数据的基类
    public class PostData {
    }

    //实验参数数据
    public class LabVarPostData : PostData
    {
        public int lab_var_id;
        public int chapter_id;
    }

    //显示原材料图片数据
    public class ShowMaterialPostData: PostData
    {
        public int material_database_id;
        public int lab_machine_id;
    }

    //对所选类型原料操作后的评分数据
    public class EvaluateShowPostData: PostData
    {
        public int material_database_id;
        public int lab_machine_id;
        public int lab_row_id;
        public int lab_bottle_id;
        public int material_id;
        public int chapter_id;
    }

    //对当前选择的原料位置给提示
    public class MaterialCommendPostData : PostData
    {
        public int material_database_id;
        public int lab_machine_id;
        public int lab_row_id;
        public int lab_bottle_id;
    }


    //计算最终实验评语与得分
    public class FinalLevelPostData: PostData
    {
        public int lab_score;

        public int chapter_id;
    }

    /// <summary>
    /// This is the base for every route; an environment variable overrides the built-in address.
    /// </summary>
    static string webURL { get { return Environment.GetEnvironmentVariable("LAB_SERVER_URL") ?? "https://203.0.113.10:8866/"; } }

    //加载实验参数
    const string labVarRoote = "load_lab_var2";

    //显示原材料
    const string showMaterialRoote = "show_material2";

    //实验流程引导
    const string labGuideRoote = "load_lab_guide2";

    //原料操作评分
    const string scoreShowRoote = "score_show2";

    //原料最终评分
    const string evaluateShowRoote = "evaluate_show2";

    //原料操作提示
    const string materialCommendRoote = "material_commend2";

    //原料最终评分评语
    const string finalLevelRoote = "final_level2";

    /// <summary>
    /// The singleton is fetched on every access, so the ids are read at the moment each request is
    /// built.
    /// </summary>
    DataContainer dataContainer {
        get { return DataContainer.get(); }
    }
    

    /// <summary>
    /// Starts the coroutine; the callbacks run on a later frame, after the response arrives.
    /// </summary>
    public void GET(string url,UnityAction<string> onSuccess = null,UnityAction<string> onFail = null)
    {
        StartCoroutine(Get(url,onSuccess,onFail));
    }

    IEnumerator Get(string url, UnityAction<string> onSuccess = null,UnityAction<string> onFail = null)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            // HTTP error status codes count as failures, just as network errors do.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);

                onFail.Invoke(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;

                onSuccess.Invoke(text);

                JsonUtility.FromJson<HTTPService>("");
            }
        }
    } 

    public void Post(string url,PostData data,UnityAction<string> onSuccess = null,UnityAction<string> onFail = null)
    {
        StartCoroutine(PostRequest(url,data,onSuccess,onFail));
    }

    IEnumerator PostRequest(string url, PostData data, UnityAction<string> onSuccess = null, UnityAction<string> onFail = null)
    {
        // JsonUtility serializes the public fields of the payload's actual subclass, so names such
        // as lab_machine_id become the JSON keys.
        string param = JsonUtility.ToJson(data);

        Debug.Log(param);

        byte[] postBytes = Encoding.Default.GetBytes(param);

        {
            UnityWebRequest webRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);

            //添加https请求头
            webRequest.uploadHandler = new UploadHandlerRaw(postBytes);

            webRequest.uploadHandler.contentType = "application/json";

            // Every POST checks the server certificate through WebRequestCert.
            webRequest.certificateHandler = new WebRequestCert();

            // 用于接收返回的数据
            webRequest.downloadHandler = new DownloadHandlerBuffer();

            // 发送请求，并等待回复
            yield return webRequest.SendWebRequest();

            // A failure sends the error text to the optional onFail; a success hands the raw body
            // text to onSuccess.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                onFail?.Invoke(webRequest.error);
            }
            else
            {
                onSuccess.Invoke(webRequest.downloadHandler.text);

            }

            // This is logged after either callback has run.
            Debug.Log("respone code:" + webRequest.responseCode);


        }
    }

    /// <summary>
    /// 显示原材料
    /// </summary>
    /// <param name="dbID">实验数据库ID</param>
    /// <param name="labID">实验机器ID</param>
    /// <param name="onSuccess"></param>
    /// <param name="onFail"></param>
    public void loadShowMaterial(int dbID = 0, int labID = 0, UnityAction<int,MaterialDatabase> onSuccess = null, UnityAction<int> onFail = null)
    {
        // Both ids default to 0 when omitted.
        var postData = new ShowMaterialPostData();

        postData.material_database_id = dbID;
        postData.lab_machine_id = labID;
        

        Post(webURL + showMaterialRoote, postData
            , (string text) => {

                Debug.Log("material");

                Debug.Log(text);

                // The reply is a JSON object whose values are the materials, copied into an array
                // in key order; {"a":X,"b":Y} becomes [X,Y] before it is loaded as LabMaterial[].
                var json = JsonMapper.ToObject(text);

                var values = new JsonData();

                values.SetJsonType(JsonType.Array);

                foreach (string key in json.Keys)
                {
                    values.Add(json[key]);
                }

                var labMaterials = DataLoader.load<MaterialDatabase.LabMaterial[]>(values);

                var mData = new MaterialDatabase();

                mData.labMaterials = labMaterials;

                // labID is passed back with the data, and also to onFail, so replies can be
                // matched to the machine requested.
                onSuccess?.Invoke(labID,mData);

                Debug.Log(mData.toJson().ToJson());

            }
            , (string text) => {

                Debug.Log(text);

                onFail?.Invoke(labID);

            });
    }

    /// <summary>
    /// 加载实验参数
    /// </summary>
    /// <param name="dbID">实验数据库ID</param>
    /// <param name="onSuccess"></param>
    /// <param name="onFail"></param>
    /// <returns></returns>
    public void loadLabVar(int dbID = 0,UnityAction<Lab> onSuccess = null, UnityAction onFail = null)
    {
        var postData = new LabVarPostData();

        postData.lab_var_id = dbID;

        // The chapter id is read from DataContainer at call time.
        postData.chapter_id = dataContainer.chapterID;

        Post(webURL+ labVarRoote,postData
            , (string text) => {

            Debug.Log("labVar");

            Debug.Log(text);

            // JsonUtility fills only those fields of Lab that match keys in the reply.
            var json = JsonUtility.FromJson<Lab>(text);

            onSuccess?.Invoke(json);

            Debug.Log( JsonUtility.ToJson(json,true));
        }
            , (string text) => {

                Debug.Log(text);

                onFail?.Invoke();

            });
    }

    /// <summary>
    /// Empty, so no request is sent on the guide route.
    /// </summary>
    public void loadLabGuide() { }


    /// <summary>
    /// 检查原料是否放置正确或者失败
    /// </summary>
    /// <param name="lab_machine_id">实验机器Id</param>
    /// <param name="lab_row_id">对应的列Id</param>
    /// <param name="lab_bottle_id">洗瓶Id</param>
    /// <param name="material_id">放入的原料Id</param>
    /// <param name="onSuccess">成功回调写入callback</param>
    /// <param name="onFail">失败回调写入callback</param>
    public void confirmMaterial(int lab_machine_id, int lab_row_id, int lab_bottle_id, int material_id, UnityAction<OperationScoreMessage> onSuccess = null, UnityAction onFail = null)
    {
        var postData = new EvaluateShowPostData();

        // Uses the same payload shape as evaluateShow, but posts to the score route.
        postData.material_database_id = dataContainer.materialDatabaseID;

        postData.lab_machine_id = lab_machine_id;
        postData.lab_row_id = lab_row_id;
        postData.lab_bottle_id = lab_bottle_id;

        postData.material_id = material_id;

        postData.chapter_id = dataContainer.chapterID;

        Post(webURL + scoreShowRoote, postData
           , (string text) => {

               Debug.Log(text);

               var json = JsonUtility.FromJson<OperationScoreMessage>(text);

               onSuccess?.Invoke(json);

           }
           , (string text) => {

               Debug.Log(text);

               // A failure gives the success callback a default OperationScoreMessage; onFail is
               // never invoked here.
               onSuccess?.Invoke(new OperationScoreMessage());

           });
    }

    /// <summary>
    /// 原料最终验证
    /// </summary>
    /// <param name="lab_machine_id"></param>
    /// <param name="lab_row_id"></param>
    /// <param name="lab_bottle_id"></param>
    /// <param name="material_id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFail"></param>
    public void evaluateShow(int lab_machine_id, int lab_row_id, int lab_bottle_id, int material_id, UnityAction<EvaluateScoreMessage> onSuccess = null, UnityAction onFail = null)
    {
        var postData = new EvaluateShowPostData();

        postData.material_database_id = dataContainer.materialDatabaseID;

        postData.lab_machine_id = lab_machine_id;
        postData.lab_row_id = lab_row_id;
        postData.lab_bottle_id = lab_bottle_id;
    
        postData.material_id = material_id;

        postData.chapter_id = dataContainer.chapterID;

        // Same payload as confirmMaterial, posted to the evaluate route.
        Post(webURL + evaluateShowRoote, postData
            , (string text) => {

                Debug.Log(text);

                var json = JsonUtility.FromJson<EvaluateScoreMessage>(text);

                onSuccess?.Invoke(json);

            }
            , (string text) => {

                Debug.Log(text);

                // A failure again reaches onSuccess, with an empty message.
                onSuccess?.Invoke(new EvaluateScoreMessage());

            });
    }

    //最终完成实验请求此API
    public void FinalLevel(int score,UnityAction<FinalLevelMessage> onSuccess = null,UnityAction onFail = null)
    {
        var postData = new FinalLevelPostData();

        postData.lab_score = score;

        postData.chapter_id = dataContainer.chapterID;

        // Sends the total score together with the current chapter.
        Post(webURL + finalLevelRoote, postData
            , (string text) => {

                Debug.Log(text);

                var json = JsonUtility.FromJson<FinalLevelMessage>(text);

                onSuccess?.Invoke(json);

            }
            , (string text) => {

                Debug.Log(text);

                // A failure yields an empty FinalLevelMessage through onSuccess, so the caller
                // still goes on.
                onSuccess?.Invoke(new FinalLevelMessage());

            });
    }
    

    //原料选择提示
    public void materialCommend(int lab_machine_id,int lab_row_id,int lab_bottle_id, UnityAction<MaterialCommendInfo> onSuccess = null, UnityAction onFail = null)
    {
        var postData = new MaterialCommendPostData();

        // Only the database id and the position are sent; no material id is included.
        postData.material_database_id = dataContainer.materialDatabaseID;

        postData.lab_machine_id = lab_machine_id;
        postData.lab_row_id = lab_row_id;
        postData.lab_bottle_id = lab_bottle_id;

        Post(webURL + materialCommendRoote, postData
            , (string text) => {

                Debug.Log(text);

                var json = JsonUtility.FromJson<MaterialCommendInfo>(text);

                onSuccess?.Invoke(json);

            }
            , (string text) => {

                Debug.Log(text);

                // As with the other calls, a failure yields a default MaterialCommendInfo through
                // onSuccess.
                onSuccess?.Invoke(new MaterialCommendInfo());

            });
    }


}
