-- Schema of timeline_database.sdf, the local timeline database TimeLine opens; the build makes the
-- file from this text.
create table users (
    id bigint not null primary key,
    name nvarchar(100) not null,
    screen_name nvarchar(100) not null,
    location nvarchar(100),
    description nvarchar(400),
    profile_image_url nvarchar(400) not null,
    profile_image_url_https nvarchar(400) not null,
    url nvarchar(400),
    protected bit not null,
    followers_count int not null,
    profile_background_color nvarchar(16) not null,
    profile_text_color nvarchar(16) not null,
    profile_link_color nvarchar(16) not null,
    profile_sidebar_fill_color nvarchar(16) not null,
    profile_sidebar_border_color nvarchar(16) not null,
    friends_count int not null,
    created_at datetime not null,
    favourites_count int not null,
    utc_offset int,
    time_zone nvarchar(100),
    profile_background_image_url nvarchar(400) not null,
    profile_background_image_url_https nvarchar(400) not null,
    profile_background_tile bit not null,
    profile_use_background_image bit not null,
    geo_enabled bit not null,
    verified bit not null,
    statuses_count int not null,
    lang nvarchar(16) not null,
    contributors_enabled bit not null,
    follow_request_sent bit,
    listed_count int not null,
    show_all_inline_media bit not null,
    default_profile bit not null,
    default_profile_image bit not null,
    is_translator bit not null
);

create table statuses (
    id bigint not null primary key,
    created_at datetime not null,
    text nvarchar(1000) not null,
    source nvarchar(1000) not null,
    truncated bit not null,
    favorited bit not null,
    in_reply_to_status_id bigint,
    in_reply_to_user_id bigint,
    in_reply_to_screen_name nvarchar(100),
    retweeted bit not null,
    retweet_count int not null,
    user_id bigint not null,
    retweeted_status bigint
);

create table entity_urls (
    id bigint not null,
    begin_offset int not null,
    end_offset int not null,
    url nvarchar(400) not null,
    display_url nvarchar(400) not null,
    expanded_url nvarchar(1000) not null,
    primary key (id, begin_offset)
);

create table entity_hashtags (
    id bigint not null,
    text nvarchar(200) not null,
    begin_offset int not null,
    end_offset int not null,
    primary key (id, begin_offset)
);

create table entity_mentions (
    id bigint not null,
    begin_offset int not null,
    end_offset int not null,
    user_id bigint not null,
    name nvarchar(100) not null,
    screen_name nvarchar(100) not null,
    primary key (id, begin_offset)
);

create table entity_media (
    id bigint not null,
    media_id bigint not null,
    type nvarchar(16) not null,
    begin_offset int not null,
    end_offset int not null,
    url nvarchar(400) not null,
    media_url nvarchar(400) not null,
    media_url_https nvarchar(400) not null,
    display_url nvarchar(400) not null,
    expanded_url nvarchar(1000) not null,
    thumb_h int not null,
    thumb_w int not null,
    thumb_resize nvarchar(8) not null,
    large_h int not null,
    large_w int not null,
    large_resize nvarchar(8) not null,
    medium_h int not null,
    medium_w int not null,
    medium_resize nvarchar(8) not null,
    small_h int not null,
    small_w int not null,
    small_resize nvarchar(8) not null,
    primary key (id, begin_offset)
);

create table direct_messages (
    id bigint not null primary key,
    created_at datetime not null,
    text nvarchar(1000) not null,
    sender bigint not null,
    recipient bigint not null
);

create table home_timeline (
    user_id bigint not null,
    status_id bigint not null,
    primary key (user_id, status_id)
);

create table lists_all (
    slug nvarchar(100) not null,
    name nvarchar(100) not null,
    uri nvarchar(400) not null,
    subscriber_count bigint not null,
    id bigint not null primary key,
    member_count bigint not null,
    created_at datetime not null,
    mode nvarchar(16) not null,
    full_name nvarchar(200) not null,
    description nvarchar(400)
);

create table lists_statuses (
    list_id bigint not null,
    status_id bigint not null,
    primary key (list_id, status_id)
);

create table list_subscribes (
    user_id bigint not null,
    list_id bigint not null,
    primary key (user_id, list_id)
);

create table friends (
    user_id bigint not null,
    friend_id bigint not null,
    primary key (user_id, friend_id)
);

create table blocking_users (
    id bigint not null primary key,
    user_id bigint
);
