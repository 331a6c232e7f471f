/*
 * A result type whose constructors set Success, MessageInfo and optionally RecordCount and Value,
 * plus static checks for required request parameters. Each check throws a plain Exception on the
 * first missing or blank entry, and its message names that parameter.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
namespace BRARINO.WmsIntf.DataAccess
{
    public class WMSCloudDataEntity : CloudDataEntity
    {
        public WMSCloudDataEntity(bool _Success, string _MessageInfo)
        {
            this.Success = _Success;
            this.MessageInfo = _MessageInfo;
        }
        public WMSCloudDataEntity(bool _Success, string _MessageInfo, int _RecordCount)
        {
            this.Success = _Success;
            this.MessageInfo = _MessageInfo;
            this.RecordCount = _RecordCount;
        }

        public WMSCloudDataEntity(bool _Success, string _MessageInfo, int _RecordCount, string _Value)
        {
            this.Success = _Success;
            this.MessageInfo = _MessageInfo;
            this.RecordCount = _RecordCount;
            this.Value = _Value;
        }
    }

    public class DAHelp
    {
        /// <summary>
        /// 检查参数的完整性
        /// </summary>
        public static void CheckDbObjectContainsKey(DbObject item, string[] array)
        {
            // A null or empty object is rejected before any names are checked, even when array is
            // empty.
            if (item == null || item.Count == 0)
            {
                throw new Exception("参数列表不能为空!");
            }
            foreach (var obj in array)
            {
                if (!item.ContainsKey(obj))
                {
                    throw new Exception("参数" + obj + "为必填项!");
                }
                else 
                {
                    // A present key still fails when its value is null or its ToString is blank.
                    if (item.GetValue(obj) == null || string.IsNullOrWhiteSpace(item.GetValue(obj).ToString()))
                    {
                        throw new Exception("参数" + obj + "的值不能为空!");
                    }
                }
            }
        }

        /// <summary>
        /// 检查参数的完整性
        /// </summary>
        public static void CheckContainsKey(List<CloudParameter> item, string[] array)
        {
            if (item == null || item.Count == 0)
            {
                throw new Exception("参数列表不能为空!");
            }

            foreach (var obj in array)
            {
                // Names are matched by exact Key equality. A missing name fails here before any
                // value is checked.
                if (!item.Exists(x => x.Key == obj))
                {
                    throw new Exception("参数" + obj + "为必填项");
                }
            }

            // Every supplied parameter must be non-blank, including those not listed in array.
            for (int i = 0; i < item.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(item[i].Value))
                {
                    throw new Exception("参数" + item[i].Key + "的值不能为空");
                }
            }
        }
        /// <summary>
        /// 检查参数的完整性
        /// </summary>
        public static void CheckContainsPram(DbArray dar, string[] array)
        {
            if (dar == null || dar.Count == 0)
            {
                throw new Exception("参数列表不能为空!");
            }

            // Each object in dar must carry every listed key with a non-blank value, and checking
            // stops at the first failure.
            foreach(DbObject dao in dar)
            {
                foreach (var obj in array)
                {
                    bool is_exists = false;
                    foreach (var dr in dao)
                    {                      
                        // Key matching is case-sensitive, and the loop stops at the first matching
                        // key.
                        if (dr.Key.Equals(obj))
                        {
                            if (dr.Value == null || string.IsNullOrWhiteSpace(dr.Value.ToString()))
                            {
                                throw new Exception("参数" + dr.Key + "的值不能为空");
                            }
                            is_exists = true;
                            break;
                        }               
                    }
                    if (!is_exists)
                    {
                        throw new Exception("参数" + obj + "为必填项");
                    }
                }
            }
        }

    }
}
