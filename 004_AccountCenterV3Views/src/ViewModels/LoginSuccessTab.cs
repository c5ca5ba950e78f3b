/*
 * Lists the tabs a successful login can point to, each with an explicit value from zero to two.
 */
using System.Drawing;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using AccountCenterV3.Utils;
using AccountCenterV3.Services;
using AccountCenterV3.Models;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using System.Windows.Threading;
using Encoder = System.Drawing.Imaging.Encoder;
using Color = System.Windows.Media.Color;

namespace AccountCenterV3.Views.ViewModels;

public enum LoginSuccessTab
{
    /// <summary>
    /// Zero is the default for any enum, so an unset field of this type reads as None.
    /// </summary>
    None = 0,       
    Subscription = 1,   // 订阅到期频道
    Credits = 2         // 积分详情频道
}
