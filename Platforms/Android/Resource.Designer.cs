#pragma warning disable 1591

namespace MitaNex.Mobile.Droid {
	
	
	public partial class Resource {
		
		public class String {
			
			public const int abc_action_bar_home_description = 2131623941;
			
			public const int abc_action_bar_up_description = 2131623942;
			
			public const int abc_action_menu_overflow_description = 2131623943;
			
			public const int abc_action_mode_done = 2131623944;
			
			public const int abc_activity_chooser_view_see_all = 2131623945;
			
			public const int abc_activitychooserview_choose_application = 2131623946;
			
			public const int abc_capital_off = 2131623947;
			
			public const int abc_capital_on = 2131623948;
			
			public const int abc_menu_alt_shortcut_label = 2131623949;
			
			public const int abc_menu_ctrl_shortcut_label = 2131623950;
			
			public const int abc_menu_delete_shortcut_label = 2131623951;
			
			public const int abc_menu_enter_shortcut_label = 2131623952;
			
			public const int abc_menu_function_shortcut_label = 2131623953;
			
			public const int abc_menu_meta_shortcut_label = 2131623954;
			
			public const int abc_menu_shift_shortcut_label = 2131623955;
			
			public const int abc_menu_space_shortcut_label = 2131623956;
			
			public const int abc_menu_sym_shortcut_label = 2131623957;
			
			public const int abc_prepend_shortcut_label = 2131623958;
			
			public const int abc_search_hint = 2131623959;
			
			public const int abc_searchview_description_clear = 2131623960;
			
			public const int abc_searchview_description_query = 2131623961;
			
			public const int abc_searchview_description_search = 2131623962;
			
			public const int abc_searchview_description_submit = 2131623963;
			
			public const int abc_searchview_description_voice = 2131623964;
			
			public const int abc_shareactionprovider_share_with = 2131623965;
			
			public const int abc_shareactionprovider_share_with_application = 2131623966;
			
			public const int abc_toolbar_collapse_description = 2131623967;
			
			public const int about = 2131623968;
			
			public const int addText = 2131623969;
			
			public const int advance = 2131623970;
			
			public const int annotation_failed = 2131623971;
			
			public const int app_name = 2131623972;
			
			public const int appbar_scrolling_view_behavior = 2131623973;
			
			public const int bookmark_add = 2131623974;
			
			public const int bookmark_already_added = 2131623975;
			
			public const int bookmark_error = 2131623976;
			
			public const int bookmark_label = 2131623977;
			
			public const int bookmark_remove_error = 2131623978;
			
			public const int bookmark_show = 2131623979;
			
			public const int bookmark_success = 2131623980;
			
			public const int bookmarks = 2131623981;
			
			public const int bottom_sheet_behavior = 2131623982;
			
			public const int browse_open_file = 2131623983;
			
			public const int cancel = 2131623984;
			
			public const int cannot_write_or_encrypted = 2131623985;
			
			public const int catalog_not_found = 2131623986;
			
			public const int character_counter_content_description = 2131623987;
			
			public const int character_counter_pattern = 2131623988;
			
			public const int clear = 2131623989;
			
			public const int common_google_play_services_enable_button = 2131623990;
			
			public const int common_google_play_services_enable_text = 2131623991;
			
			public const int common_google_play_services_enable_title = 2131623992;
			
			public const int common_google_play_services_install_button = 2131623993;
			
			public const int common_google_play_services_install_text = 2131623994;
			
			public const int common_google_play_services_install_title = 2131623995;
			
			public const int common_google_play_services_notification_channel_name = 2131623996;
			
			public const int common_google_play_services_notification_ticker = 2131623997;
			
			public const int common_google_play_services_unknown_issue = 2131623998;
			
			public const int common_google_play_services_unsupported_text = 2131623999;
			
			public const int common_google_play_services_update_button = 2131624000;
			
			public const int common_google_play_services_update_text = 2131624001;
			
			public const int common_google_play_services_update_title = 2131624002;
			
			public const int common_google_play_services_updating_text = 2131624003;
			
			public const int common_google_play_services_wear_update_text = 2131624004;
			
			public const int common_open_on_phone = 2131624005;
			
			public const int common_signin_button_text = 2131624006;
			
			public const int common_signin_button_text_long = 2131624007;
			
			public const int confirm = 2131624008;
			
			public const int copy_text = 2131624009;
			
			public const int copy_text_to_clipboard = 2131624010;
			
			public const int copy_toast_msg = 2131624011;
			
			public const int create_pdf = 2131624012;
			
			public const int curl_pages = 2131624013;
			
			public const int delete = 2131624014;
			
			public const int delete_signature_message = 2131624015;
			
			public const int done = 2131624016;
			
			public const int dual_page = 2131624017;
			
			public const int editText = 2131624018;
			
			public const int edit_catalog_failed = 2131624019;
			
			public const int exiting = 2131624020;
			
			public const int fab_transformation_scrim_behavior = 2131624021;
			
			public const int fab_transformation_sheet_behavior = 2131624022;
			
			public const int failed_encryption = 2131624023;
			
			public const int failed_invalid_format = 2131624024;
			
			public const int failed_invalid_password = 2131624025;
			
			public const int failed_invalid_path = 2131624026;
			
			public const int failed_unknown = 2131624027;
			
			public const int fallback_menu_item_copy_link = 2131624028;
			
			public const int fallback_menu_item_open_in_browser = 2131624029;
			
			public const int fallback_menu_item_share_link = 2131624030;
			
			public const int file_not_exist = 2131624031;
			
			public const int file_not_exist_error = 2131624032;
			
			public const int file_not_opened = 2131624033;
			
			public const int fill = 2131624034;
			
			public const int free = 2131624035;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131624036;
			
			public const int highlight_texts = 2131624037;
			
			public const int horizontal = 2131624038;
			
			public const int input_password = 2131624039;
			
			public const int javascript = 2131624040;
			
			public const int Load_More = 2131623940;
			
			public const int loading = 2131624041;
			
			public const int loading_pdf = 2131624042;
			
			public const int mr_button_content_description = 2131624043;
			
			public const int mr_cast_button_connected = 2131624044;
			
			public const int mr_cast_button_connecting = 2131624045;
			
			public const int mr_cast_button_disconnected = 2131624046;
			
			public const int mr_cast_dialog_title_view_placeholder = 2131624047;
			
			public const int mr_chooser_searching = 2131624048;
			
			public const int mr_chooser_title = 2131624049;
			
			public const int mr_controller_album_art = 2131624050;
			
			public const int mr_controller_casting_screen = 2131624051;
			
			public const int mr_controller_close_description = 2131624052;
			
			public const int mr_controller_collapse_group = 2131624053;
			
			public const int mr_controller_disconnect = 2131624054;
			
			public const int mr_controller_expand_group = 2131624055;
			
			public const int mr_controller_no_info_available = 2131624056;
			
			public const int mr_controller_no_media_selected = 2131624057;
			
			public const int mr_controller_pause = 2131624058;
			
			public const int mr_controller_play = 2131624059;
			
			public const int mr_controller_stop = 2131624060;
			
			public const int mr_controller_stop_casting = 2131624061;
			
			public const int mr_controller_volume_slider = 2131624062;
			
			public const int mr_dialog_groupable_header = 2131624063;
			
			public const int mr_dialog_transferable_header = 2131624064;
			
			public const int mr_system_route_name = 2131624065;
			
			public const int mr_user_route_category_name = 2131624066;
			
			public const int mtrl_chip_close_icon_content_description = 2131624067;
			
			public const int no = 2131624068;
			
			public const int no_bookmarks = 2131624069;
			
			public const int no_more_found = 2131624070;
			
			public const int no_more_redo = 2131624071;
			
			public const int no_more_undo = 2131624072;
			
			public const int no_pdf_outlines = 2131624073;
			
			public const int note_content = 2131624074;
			
			public const int ok = 2131624075;
			
			public const int open_asset = 2131624076;
			
			public const int open_http = 2131624077;
			
			public const int open_sdcard = 2131624078;
			
			public const int original = 2131624079;
			
			public const int outline = 2131624080;
			
			public const int page_change_block = 2131624081;
			
			public const int password_toggle_content_description = 2131624082;
			
			public const int path_password_eye = 2131624083;
			
			public const int path_password_eye_mask_strike_through = 2131624084;
			
			public const int path_password_eye_mask_visible = 2131624085;
			
			public const int path_password_strike_through = 2131624086;
			
			public const int pdf_outline = 2131624087;
			
			public const int pdf_print_calculation_failed = 2131624088;
			
			public const int pdf_print_not_available = 2131624089;
			
			public const int please_wait = 2131624090;
			
			public const int print = 2131624091;
			
			public const int process_selected_text = 2131624092;
			
			public const int reset = 2131624093;
			
			public const int save = 2131624094;
			
			public const int save_msg = 2131624095;
			
			public const int saved_message = 2131624096;
			
			public const int saving = 2131624097;
			
			public const int search_menu_title = 2131624098;
			
			public const int simple_open_gl = 2131624099;
			
			public const int single_page = 2131624100;
			
			public const int square = 2131624101;
			
			public const int squiggly = 2131624102;
			
			public const int status_bar_notification_info_overflow = 2131624103;
			
			public const int strikeout = 2131624104;
			
			public const int thumbnail_creation_running = 2131624105;
			
			public const int todo_3d = 2131624106;
			
			public const int todo_attachment = 2131624107;
			
			public const int todo_java_script = 2131624108;
			
			public const int todo_open_url = 2131624109;
			
			public const int todo_play_movie = 2131624110;
			
			public const int todo_play_sound = 2131624111;
			
			public const int underline = 2131624112;
			
			public const int using_RGB_4444 = 2131624113;
			
			public const int using_RGB_565 = 2131624114;
			
			public const int vertical = 2131624115;
			
			public const int view_pager = 2131624116;
			
			public const int warning = 2131624117;
			
			public const int yes = 2131624118;
			
			public const int Crop = 2131623937;
			
			public const int EnterText = 2131623938;
			
			public const int Hello = 2131623939;
			
			public const int ApplicationName = 2131623936;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
