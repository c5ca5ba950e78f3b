/*
 * Loads the product combo list synchronously inside the constructor, so each GetInstance call
 * makes a fresh request and returns only after it ends. The request sends AidedBase.ProductMinPid
 * as pid and use_type 1. The primary helper gets two attempts, and the fallback helper gets two
 * more. InitServer leaves _getCombos non-null: it starts empty, a JSON null body becomes an empty
 * list, and any failure leaves it empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    public class ProductComboServer
    {
        /// <summary>
        /// 返回获取产品Combo列表
        /// </summary>
        public List<Combo> _getCombos { get; set; } = new List<Combo>();

        //Http请求数据帮助类参数
        private readonly string address = "/api/v1/goods";
        /// <summary>
        /// InitServer must run only once per instance, because Dictionary.Add throws on a repeated
        /// key. The private constructor is its only caller.
        /// </summary>
        private Dictionary<string, object> _paramenter = new Dictionary<string, object>();

        /// <summary>
        /// 构造函数
        /// </summary>
        private ProductComboServer()
        {
            InitServer();
        }

        /// <summary>
        /// 公开构造函数
        /// </summary>
        /// <returns></returns>
        public static ProductComboServer GetInstance()
        {
            return new ProductComboServer();
        }


        /// <summary>
        /// 初始化产品数据
        /// </summary>
        private void InitServer()
        {
            _getCombos = new List<Combo>();

            try
            {
                AidedBase.LogProt?.Info("ProductComboServer Init");
                int adPid = AidedBase.ProductMinPid;
                // A pid of 0 is only logged. The request is still sent with pid 0.
                if (adPid == 0)
                {
                    AidedBase.LogProt?.Info($"ProductMinPid :{adPid}");
                }
                _paramenter.Add("pid", adPid.ToString());
                _paramenter.Add("use_type", 1.ToString());
                string urlstr = ApiUrlServer.GetApiUrl(ApiType.POST_GOODS);
                string paramenterstr = AidedBase.GetHttpPatamenter(_paramenter);

                HttpHelperBaseGetData(urlstr, paramenterstr);

            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("ProductComboServer:", ex);
            }
        }

        /// <summary>
        /// 获得单次连接产品数据
        /// </summary>
        private void HttpHelperBaseGetData(string urlstr, string paramenterstr)
        {
            try
            {
                HttpHelperBase hh = new HttpHelperBase();

                //获得产品数据
                string gettext = hh.GetProduct(urlstr, paramenterstr);

                //Reader data
                if (!string.IsNullOrEmpty(gettext))
                {
                    // If deserialization throws, the catch below logs it with no retry or
                    // fallback, and the list stays empty.
                    _getCombos = JsonConvert.DeserializeObject<List<Combo>>(gettext) ?? new List<Combo>();
                }
                else
                {
                    gettext = hh.GetProduct(urlstr, paramenterstr);
                    if (!string.IsNullOrEmpty(gettext))
                    {//再次访问
                        _getCombos = JsonConvert.DeserializeObject<List<Combo>>(gettext) ?? new List<Combo>();
                    }
                    else
                    {//再次访问
                        // Both primary attempts returned nothing. The return skips the empty-list
                        // log below, so a fallback that also fails leaves the list empty without
                        // that message.
                        NewHttpHelperBaseGetData(urlstr, paramenterstr);
                        return;
                    }
                }

                // A JSON "null" body reads as the empty list, as a failed request leaves it.
                if (_getCombos.Count < 1)
                {
                    AidedBase.LogProt?.Info("ProductComboServer:ProductCombo list is null");
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("ProductComboServer HttpHelperBaseGetData:", ex);
            }
        }

        private void NewHttpHelperBaseGetData(string newurl, string newparamenter)
        {
            try
            {
                NewHttpHelperBase nhh = new NewHttpHelperBase();
                string newgettext = nhh.NewGetProduct(newurl, newparamenter);

                //Reader data
                if (!string.IsNullOrEmpty(newgettext))
                {
                    _getCombos = JsonConvert.DeserializeObject<List<Combo>>(newgettext) ?? new List<Combo>();
                }
                else
                {
                    // This second fallback attempt is the last one. If it is also empty, nothing
                    // is logged and the list stays empty.
                    newgettext = nhh.NewGetProduct(newurl, newparamenter);
                    if (!string.IsNullOrEmpty(newgettext))
                    {//再次访问
                        _getCombos = JsonConvert.DeserializeObject<List<Combo>>(newgettext) ?? new List<Combo>();
                    }
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("ProductComboServer NewHttpHelperBaseGetData:", ex);
            }
        }
    }
}
