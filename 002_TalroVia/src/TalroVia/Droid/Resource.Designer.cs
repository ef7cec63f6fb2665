#pragma warning disable 1591

namespace TalroVia.Droid
{
	public partial class Resource
	{
		
		public class String
		{
			
			// aapt resource value: 0x7f080028
			public const int ApplicationName = 2131230760;
			
			// aapt resource value: 0x7f080027
			public const int Hello = 2131230759;
			
			// aapt resource value: 0x7f08000f
			public const int abc_action_bar_home_description = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int abc_action_bar_home_description_format = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int abc_action_bar_home_subtitle_description_format = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int abc_action_bar_up_description = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int abc_action_menu_overflow_description = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int abc_action_mode_done = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int abc_activity_chooser_view_see_all = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int abc_activitychooserview_choose_application = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int abc_capital_off = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int abc_capital_on = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int abc_search_hint = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int abc_searchview_description_clear = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int abc_searchview_description_query = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int abc_searchview_description_search = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int abc_searchview_description_submit = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int abc_searchview_description_voice = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int abc_shareactionprovider_share_with = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int abc_shareactionprovider_share_with_application = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int abc_toolbar_collapse_description = 2131230753;
			
			// aapt resource value: 0x7f080023
			public const int appbar_scrolling_view_behavior = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int bottom_sheet_behavior = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int character_counter_pattern = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int library_name = 2131230758;
			
			// aapt resource value: 0x7f080046
			public const int fmt_afternoon = 2131230790;
			
			// aapt resource value: 0x7f08003c
			public const int fmt_date = 2131230780;
			
			// aapt resource value: 0x7f08003e
			public const int fmt_datetime = 2131230782;
			
			// aapt resource value: 0x7f080043
			public const int fmt_dawn = 2131230787;
			
			// aapt resource value: 0x7f080047
			public const int fmt_evening = 2131230791;
			
			// aapt resource value: 0x7f080049
			public const int fmt_iap_err = 2131230793;
			
			// aapt resource value: 0x7f080041
			public const int fmt_in60min = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int fmt_justnow = 2131230786;
			
			// aapt resource value: 0x7f08003d
			public const int fmt_longdate = 2131230781;
			
			// aapt resource value: 0x7f080040
			public const int fmt_longtime = 2131230784;
			
			// aapt resource value: 0x7f080044
			public const int fmt_morning = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int fmt_noon = 2131230789;
			
			// aapt resource value: 0x7f08003f
			public const int fmt_patime = 2131230783;
			
			// aapt resource value: 0x7f080048
			public const int fmt_pre_yesterday = 2131230792;
			
			// aapt resource value: 0x7f08004a
			public const int hello = 2131230794;
			
			// aapt resource value: 0x7f080000
			public const int mr_button_content_description = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int mr_chooser_searching = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int mr_chooser_title = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int mr_controller_casting_screen = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int mr_controller_close_description = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int mr_controller_collapse_group = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int mr_controller_disconnect = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int mr_controller_expand_group = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int mr_controller_no_info_available = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int mr_controller_no_media_selected = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int mr_controller_pause = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int mr_controller_play = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int mr_controller_stop = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int mr_system_route_name = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int mr_user_route_category_name = 2131230734;
			
			// aapt resource value: 0x7f080022
			public const int status_bar_notification_info_overflow = 2131230754;
			
			// aapt resource value: 0x7f080029
			public const int app_back = 2131230761;
			
			// aapt resource value: 0x7f08002b
			public const int app_cancel = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int app_continue = 2131230764;
			
			// aapt resource value: 0x7f080031
			public const int app_delete = 2131230769;
			
			// aapt resource value: 0x7f080036
			public const int app_edit = 2131230774;
			
			// aapt resource value: 0x7f080035
			public const int app_find = 2131230773;
			
			// aapt resource value: 0x7f080034
			public const int app_finish = 2131230772;
			
			// aapt resource value: 0x7f08004b
			public const int app_name = 2131230795;
			
			// aapt resource value: 0x7f080032
			public const int app_nextstep = 2131230770;
			
			// aapt resource value: 0x7f08002a
			public const int app_ok = 2131230762;
			
			// aapt resource value: 0x7f080033
			public const int app_prevstep = 2131230771;
			
			// aapt resource value: 0x7f080030
			public const int app_save = 2131230768;
			
			// aapt resource value: 0x7f08002e
			public const int app_send = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int app_set = 2131230767;
			
			// aapt resource value: 0x7f08004c
			public const int app_share = 2131230796;
			
			// aapt resource value: 0x7f08002d
			public const int app_tip = 2131230765;
			
			// aapt resource value: 0x7f08003a
			public const int applet_seccode_fail_tip = 2131230778;
			
			// aapt resource value: 0x7f080039
			public const int applet_seccode_tip = 2131230777;
			
			// aapt resource value: 0x7f080038
			public const int applet_secimg_change = 2131230776;
			
			// aapt resource value: 0x7f080037
			public const int applet_secimg_title = 2131230775;
			
			// aapt resource value: 0x7f08003b
			public const int verify_password_null_tip = 2131230779;
			
			// aapt resource value: 0x7f08004d
			public const int enter = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int reg = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int goto_send = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int goto_pay = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int goto_fav = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int launch_wx = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int check_timeline_supported = 2131230803;
			
			// aapt resource value: 0x7f080055
			public const int get_from_wx_title = 2131230805;
			
			// aapt resource value: 0x7f080054
			public const int send_to_wx_title = 2131230804;
			
			// aapt resource value: 0x7f080057
			public const int pay_by_wx_title = 2131230807;
			
			// aapt resource value: 0x7f080056
			public const int show_from_wx_title = 2131230806;
			
			// aapt resource value: 0x7f080058
			public const int prepay_id_wx_text = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int invoke_ip = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int prepay_id_value = 2131230810;
			
			// aapt resource value: 0x7f08005f
			public const int launch_from_wx = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int input_openid = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int input_scope = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int send = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int receive = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int is_timeline = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int send_text = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int send_text_default = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int send_img = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int send_img_file_not_exist = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int send_file = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int send_file_file_not_exist = 2131230826;
			
			// aapt resource value: 0x7f08006c
			public const int send_music = 2131230828;
			
			// aapt resource value: 0x7f08006b
			public const int send_pic = 2131230827;
			
			// aapt resource value: 0x7f08006d
			public const int send_video = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int send_webpage = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int send_appdata = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int send_emoji = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int share_text_to_weixin = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int share_text_default = 2131230834;
			
			// aapt resource value: 0x7f080073
			public const int share_url_to_weixin = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int share_pic_to_weixin = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int share_music_to_weixin = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int share_video_to_weixin = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int share_appdata_to_weixin = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int register_as_weixin_app_sender = 2131230840;
			
			// aapt resource value: 0x7f08007a
			public const int unregister_from_weixin = 2131230842;
			
			// aapt resource value: 0x7f080079
			public const int get_token_from_weixin = 2131230841;
			
			// aapt resource value: 0x7f08007b
			public const int show_from_wx_tip = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int unifiedorder_v3_wx = 2131230844;
			
			// aapt resource value: 0x7f08007d
			public const int pay__pre_by_wxap = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int pay_by_wxap = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int check_pay = 2131230847;
			
			// aapt resource value: 0x7f080080
			public const int input_reqkey = 2131230848;
			
			// aapt resource value: 0x7f080081
			public const int input_package_value = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int input_sign = 2131230850;
			
			// aapt resource value: 0x7f08005b
			public const int errcode_success = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int errcode_cancel = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int errcode_deny = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int errcode_unknown = 2131230814;
			
			// aapt resource value: 0x7f080083
			public const int getting_access_token = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int get_access_token_succ = 2131230852;
			
			// aapt resource value: 0x7f080085
			public const int get_access_token_fail = 2131230853;
			
			// aapt resource value: 0x7f080086
			public const int getting_prepayid = 2131230854;
			
			// aapt resource value: 0x7f080088
			public const int get_prepayid_succ = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int get_prepayid_fail = 2131230857;
			
			// aapt resource value: 0x7f080087
			public const int paying = 2131230855;
			
			// aapt resource value: 0x7f08008a
			public const int pay_result_tip = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int pay_result_callback_msg = 2131230859;
			
			// aapt resource value: 0x7f08008c
			public const int bc_pay = 2131230860;
			
			// aapt resource value: 0x7f08008d
			public const int bc_pay_wx_title = 2131230861;
			
			// aapt resource value: 0x7f08008e
			public const int bc_pay_goto_wx = 2131230862;
			
			// aapt resource value: 0x7f0800a3
			public const int umeng_socialize_cancel_btn_str = 2131230883;
			
			// aapt resource value: 0x7f0800a2
			public const int umeng_socialize_content_hint = 2131230882;
			
			// aapt resource value: 0x7f0800a5
			public const int umeng_socialize_female = 2131230885;
			
			// aapt resource value: 0x7f0800a8
			public const int umeng_socialize_mail = 2131230888;
			
			// aapt resource value: 0x7f0800a6
			public const int umeng_socialize_male = 2131230886;
			
			// aapt resource value: 0x7f0800a4
			public const int umeng_socialize_send_btn_str = 2131230884;
			
			// aapt resource value: 0x7f0800a7
			public const int umeng_socialize_share = 2131230887;
			
			// aapt resource value: 0x7f080090
			public const int umeng_socialize_sharetodouban = 2131230864;
			
			// aapt resource value: 0x7f080094
			public const int umeng_socialize_sharetolinkin = 2131230868;
			
			// aapt resource value: 0x7f080091
			public const int umeng_socialize_sharetorenren = 2131230865;
			
			// aapt resource value: 0x7f08008f
			public const int umeng_socialize_sharetosina = 2131230863;
			
			// aapt resource value: 0x7f080092
			public const int umeng_socialize_sharetotencent = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int umeng_socialize_sharetotwitter = 2131230867;
			
			// aapt resource value: 0x7f0800aa
			public const int umeng_socialize_sina = 2131230890;
			
			// aapt resource value: 0x7f0800a9
			public const int umeng_socialize_sms = 2131230889;
			
			// aapt resource value: 0x7f0800a0
			public const int umeng_example_home_btn_plus = 2131230880;
			
			// aapt resource value: 0x7f08009f
			public const int umeng_socialize_text_add_custom_platform = 2131230879;
			
			// aapt resource value: 0x7f0800bc
			public const int umeng_socialize_text_alipay_key = 2131230908;
			
			// aapt resource value: 0x7f0800c0
			public const int umeng_socialize_text_dingding_key = 2131230912;
			
			// aapt resource value: 0x7f08009b
			public const int umeng_socialize_text_douban_key = 2131230875;
			
			// aapt resource value: 0x7f0800c2
			public const int umeng_socialize_text_dropbox_key = 2131230914;
			
			// aapt resource value: 0x7f0800ae
			public const int umeng_socialize_text_evernote_key = 2131230894;
			
			// aapt resource value: 0x7f0800b0
			public const int umeng_socialize_text_facebook_key = 2131230896;
			
			// aapt resource value: 0x7f0800b1
			public const int umeng_socialize_text_facebookmessager_key = 2131230897;
			
			// aapt resource value: 0x7f0800ba
			public const int umeng_socialize_text_flickr_key = 2131230906;
			
			// aapt resource value: 0x7f0800b7
			public const int umeng_socialize_text_foursquare_key = 2131230903;
			
			// aapt resource value: 0x7f0800be
			public const int umeng_socialize_text_googleplus_key = 2131230910;
			
			// aapt resource value: 0x7f0800b3
			public const int umeng_socialize_text_instagram_key = 2131230899;
			
			// aapt resource value: 0x7f0800bd
			public const int umeng_socialize_text_kakao_key = 2131230909;
			
			// aapt resource value: 0x7f0800ad
			public const int umeng_socialize_text_laiwangdynamic_key = 2131230893;
			
			// aapt resource value: 0x7f0800b9
			public const int umeng_socialize_text_line_key = 2131230905;
			
			// aapt resource value: 0x7f0800b6
			public const int umeng_socialize_text_linkedin_key = 2131230902;
			
			// aapt resource value: 0x7f0800bf
			public const int umeng_socialize_text_more_key = 2131230911;
			
			// aapt resource value: 0x7f0800b4
			public const int umeng_socialize_text_pinterest_key = 2131230900;
			
			// aapt resource value: 0x7f0800b5
			public const int umeng_socialize_text_pocket_key = 2131230901;
			
			// aapt resource value: 0x7f080098
			public const int umeng_socialize_text_qq_key = 2131230872;
			
			// aapt resource value: 0x7f080099
			public const int umeng_socialize_text_qq_zone_key = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int umeng_socialize_text_renren_key = 2131230874;
			
			// aapt resource value: 0x7f080097
			public const int umeng_socialize_text_sina_key = 2131230871;
			
			// aapt resource value: 0x7f080095
			public const int umeng_socialize_text_tencent_key = 2131230869;
			
			// aapt resource value: 0x7f0800bb
			public const int umeng_socialize_text_tumblr_key = 2131230907;
			
			// aapt resource value: 0x7f0800b2
			public const int umeng_socialize_text_twitter_key = 2131230898;
			
			// aapt resource value: 0x7f0800c1
			public const int umeng_socialize_text_vkontakte_key = 2131230913;
			
			// aapt resource value: 0x7f0800a1
			public const int umeng_socialize_text_waitting_share = 2131230881;
			
			// aapt resource value: 0x7f08009d
			public const int umeng_socialize_text_weixin_circle_key = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int umeng_socialize_text_weixin_fav_key = 2131230878;
			
			// aapt resource value: 0x7f08009c
			public const int umeng_socialize_text_weixin_key = 2131230876;
			
			// aapt resource value: 0x7f080096
			public const int umeng_socialize_text_wenxin_fav = 2131230870;
			
			// aapt resource value: 0x7f0800b8
			public const int umeng_socialize_text_whatsapp_key = 2131230904;
			
			// aapt resource value: 0x7f0800af
			public const int umeng_socialize_text_ydnote_key = 2131230895;
			
			// aapt resource value: 0x7f0800ab
			public const int umeng_socialize_text_yixin_key = 2131230891;
			
			// aapt resource value: 0x7f0800ac
			public const int umeng_socialize_text_yixincircle_key = 2131230892;
			
			// aapt resource value: 0x7f0800c3
			public const int msg_generate_preId = 2131230915;
			
			// aapt resource value: 0x7f0800c4
			public const int toast_loading = 2131230916;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int Tabbar = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int Toolbar = 2130903041;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
	}
}
#pragma warning restore 1591
